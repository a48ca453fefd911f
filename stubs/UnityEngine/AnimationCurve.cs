// Stand-in for the Unity engine (4.x API): AnimationCurve and Keyframe, evaluated for real as cubic
// Hermite segments; both round-trip through XmlSerializer.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> sorted = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Sorted by time.</summary>
        public Keyframe[] keys
        {
            get => sorted.ToArray();
            set
            {
                sorted.Clear();
                foreach (Keyframe k in value) AddKey(k);
            }
        }

        public int length => sorted.Count;

        /// <summary>The new key's index, or -1 without adding when a key stands at that time.</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < sorted.Count && sorted[i].time < key.time) i++;
            if (i < sorted.Count && sorted[i].time == key.time) return -1;
            sorted.Insert(i, key);
            return i;
        }

        public float Evaluate(float time)
        {
            if (sorted.Count == 0) return 0f;
            if (time <= sorted[0].time) return sorted[0].value;
            if (time >= sorted[sorted.Count - 1].time) return sorted[sorted.Count - 1].value;
            int i = 0;
            while (sorted[i + 1].time <= time) i++;
            Keyframe a = sorted[i], b = sorted[i + 1];
            float gap = b.time - a.time, s = (time - a.time) / gap, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * gap * a.outTangent
                + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * gap * b.inTangent;
        }
    }
}
