// Stand-in for the Unity engine (4.x API): meshes, renderers, materials, lights, cameras, text,
// particles, audio and the animator. Plain state: nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        internal Vector3 min, max;
        public int[] triangles = new int[0];

        public Vector3[] vertices
        {
            get => points;
            set
            {
                points = value;
                min = max = value.Length > 0 ? value[0] : Vector3.zero;
                foreach (Vector3 v in value)
                {
                    min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                    max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
                }
            }
        }

        /// <summary>One mesh of every instance's vertices put through its matrix.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            // mergeSubMeshes is ignored and all triangles go into one list; Unity keeps one
            // submesh per instance when it is false.
            var allVertices = new List<Vector3>();
            var allTriangles = new List<int>();
            foreach (CombineInstance part in combine)
            {
                if (part.mesh == null) continue;
                foreach (int t in part.mesh.triangles) allTriangles.Add(t + allVertices.Count);
                foreach (Vector3 v in part.mesh.vertices) allVertices.Add(part.transform.MultiplyPoint(v));
            }
            triangles = allTriangles.ToArray();
            vertices = allVertices.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var c in source.colors) colors[c.Key] = c.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public bool castShadows = true;
        public bool receiveShadows = true;
        Material instance;

        /// <summary>This renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (instance == null) sharedMaterial = instance = new Material(sharedMaterial ?? new Material());
                return instance;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                // Checks only activeInHierarchy and not the camera's enabled flag, which Unity's
                // Camera.main also requires.
                foreach (Camera c in Engine.All<Camera>())
                    if (c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public float startLifetime = 1f;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        /// <summary>
        /// A plain field here that any code can set; in Unity, isPlaying is read-only and reflects
        /// actual playback.
        /// </summary>
        public bool isPlaying;
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }
}
