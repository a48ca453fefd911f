// Stand-in for the Unity engine (4.x API): colliders as world-space axis-aligned boxes, linecasts,
// character controllers and rigidbodies. Plain: nothing is simulated beyond what the callers read.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
        internal virtual bool Box(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override bool Box(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.position + center;
            min = c - size / 2f;
            max = c + size / 2f;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override bool Box(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            if (sharedMesh == null || sharedMesh.vertices.Length == 0) return false;
            // Uses only the mesh's bounds, moved by the object's position and ignoring its
            // rotation; Unity tests the mesh's actual triangles.
            min = transform.position + sharedMesh.min;
            max = transform.position + sharedMesh.max;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// Moves straight through everything and returns nothing; Unity's Move stops at colliders,
        /// slides along them and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
        internal override bool Box(out Vector3 min, out Vector3 max)
        {
            var half = new Vector3(radius, height / 2f, radius);
            min = transform.position - half;
            max = transform.position + half;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask);

        /// <summary>The nearest solid box the segment enters; a box holding the start is not hit.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = default;
            float best = 2f;
            Vector3 d = end - start;
            foreach (Collider c in Engine.colliders)
            {
                if (c.destroyed || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.gameObject.activeInHierarchy) continue;
                if (!c.Box(out Vector3 min, out Vector3 max)) continue;
                float enter = 0f, leave = 1f;
                bool inside = true;
                for (int axis = 0; axis < 3 && enter <= leave; axis++)
                {
                    float s = start[axis], v = d[axis], lo = min[axis], hi = max[axis];
                    inside &= s >= lo && s <= hi;
                    if (System.Math.Abs(v) < 1e-9f)
                    {
                        if (s < lo || s > hi) leave = -1f;
                        continue;
                    }
                    float a = (lo - s) / v, b = (hi - s) / v;
                    enter = System.Math.Max(enter, System.Math.Min(a, b));
                    leave = System.Math.Min(leave, System.Math.Max(a, b));
                }
                if (inside || enter > leave || enter >= best) continue;
                best = enter;
                hitInfo = new RaycastHit { collider = c };
            }
            return best <= 1f;
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public bool freezeRotation;
        public float mass = 1f;
        public Vector3 velocity;
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Only Impulse changes velocity, and nothing moves the body by it; in Unity every mode
            // affects the body's motion during the physics step.
            if (mode == ForceMode.Impulse) velocity += force / mass;
        }
    }
}
