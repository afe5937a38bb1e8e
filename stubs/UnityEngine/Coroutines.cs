// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions. Not Unity's code; written from what src calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal bool done;
        object wait;
        int yieldFrame;
        double until;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Add(routine);
            running.Add(c);
            c.Step();
            return c;
        }

        // Runs the routine (and nested IEnumerators, which run inline) up to its next yield.
        void Step()
        {
            while (!done)
            {
                var top = stack[stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.RemoveAt(stack.Count - 1);
                    if (stack.Count == 0) Finish();
                    continue;
                }
                if (top.Current is IEnumerator inner) { stack.Add(inner); continue; }
                wait = top.Current;
                yieldFrame = Time.frameCount;
                if (wait is WaitForSeconds w) until = Time.t + w.seconds;
                return;
            }
        }

        // A routine waiting on this one (yield return coroutine) resumes at once, as in Unity.
        void Finish()
        {
            done = true;
            foreach (var c in running.ToArray()) if (!c.done && c.wait == this && !c.owner.destroyed) c.Step();
        }

        bool Ready(int phase) => wait switch
        {
            WaitForFixedUpdate _ => phase == 1,
            WaitForEndOfFrame _ => phase == 2,
            _ when phase != 0 => false,
            WaitForSeconds _ => Time.t >= until && Time.frameCount > yieldFrame,
            Coroutine other => other.done,
            _ => Time.frameCount > yieldFrame,
        };

        /// <summary>Resumes waiting coroutines: phase 0 after Update, 1 after each fixed step, 2 at end of frame.</summary>
        internal static void Run(int phase)
        {
            foreach (var c in running.ToArray())
                if (!c.done && !c.owner.destroyed && c.Ready(phase)) c.Step();
            running.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        internal static double t, ft, rt;
        internal static float dt;
        internal static bool inFixed;

        public static float time => (float)(inFixed ? ft : t);
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => (float)rt;
        /// <summary>
        /// This advances only once per frame, with the virtual clock. Unity's reads real wall-clock
        /// time, which also moves within a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)rt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            t = ft = rt = 0; dt = 0; inFixed = false;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }
}
