// Stand-in for the Unity engine (Animator, AnimatorStateInfo, AnimationClip): parameters and the played state, timed on the frame clock.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time, len;
        internal bool looping;
        public int shortNameHash { get { return hash; } }
        public int fullPathHash { get { return hash; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return len; } }
        public bool loop { get { return looping; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash || Animator.StringToHash("Base Layer." + name) == hash; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        int stateHash;
        string stateName = "";
        float stateStart;
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>
        /// Any parameter name is stored and read back, where Unity warns and ignores names its
        /// controller does not define.
        /// </summary>
        T Get<T>(int id) { object v; return parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        /// <summary>
        /// The trigger stays true until it is set again, where Unity clears it when a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { parameters[id] = true; }

        AnimationClip Clip()
        {
            foreach (AnimationClip c in runtimeAnimatorController.animationClips) if (c != null && c.name == stateName) return c;
            return null;
        }
        public void Play(string name) { Play(name, -1, float.NegativeInfinity); }
        public void Play(string name, int layer) { Play(name, layer, float.NegativeInfinity); }
        public void Play(string name, int layer, float normalizedTime)
        {
            int h = StringToHash(name);
            if (h == stateHash && float.IsNegativeInfinity(normalizedTime)) return;
            stateName = name;
            stateHash = h;
            AnimationClip c = Clip();
            float len = c != null ? c.length : 1f;
            stateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * len / (speed == 0 ? 1f : speed);
        }

        /// <summary>
        /// layerIndex is ignored: one state serves all layers and has hash 0 before any Play, where
        /// Unity starts each layer in its controller's default state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip c = Clip();
            float len = c != null ? c.length : 1f;
            return new AnimatorStateInfo { hash = stateHash, len = len, looping = c != null && c.isLooping, time = len <= 0 ? 1f : (Time.time - stateStart) * speed / len };
        }
    }
}
