// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and Avatar (Unity engine): parameters and settings as state, no animation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private Avatar m_Avatar;
        [SerializeField] private bool m_ApplyRootMotion;
        [SerializeField] private AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

        [SerializeField] private float m_Speed = 1f;
        private Dictionary<string, float> m_Floats;
        private Dictionary<string, int> m_Integers;
        private Dictionary<string, bool> m_Bools;
        private HashSet<string> m_Triggers;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
        }

        public void SetTrigger(string name) { (m_Triggers ??= new HashSet<string>()).Add(name); }
        public void ResetTrigger(string name) { m_Triggers?.Remove(name); }

        public void SetBool(string name, bool value) { (m_Bools ??= new Dictionary<string, bool>())[name] = value; }
        public bool GetBool(string name) { return m_Bools != null && m_Bools.TryGetValue(name, out bool v) && v; }

        public void SetFloat(string name, float value) { (m_Floats ??= new Dictionary<string, float>())[name] = value; }
        public float GetFloat(string name) { return m_Floats != null && m_Floats.TryGetValue(name, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { (m_Integers ??= new Dictionary<string, int>())[name] = value; }
        public int GetInteger(string name) { return m_Integers != null && m_Integers.TryGetValue(name, out int v) ? v : 0; }
    }
}
