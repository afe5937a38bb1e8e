// Stand-in for the Unity engine (UnityEngine): Animator (parameter store; no state machine). Not Unity's code; written from what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps its parameters by name. A trigger stays set (nothing consumes it) and reads as GetBool(name) == true.</summary>
    public class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, float> values = new Dictionary<string, float>(); // a copy starts with none, as Unity's

        float Get(string name) => values.TryGetValue(name, out float v) ? v : 0f;

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => Get(name);
        public void SetBool(string name, bool value) => values[name] = value ? 1f : 0f;
        public bool GetBool(string name) => Get(name) != 0f;
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => (int)Get(name);
        public void SetTrigger(string name) => values[name] = 1f;
    }
}
