// Stand-in for the Unity engine (UnityEngine): the player loop, driven by the start program and tests. Stand-in only, not a Unity API.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Real seconds per frame (virtual clock).</summary>
        public static float FrameTime { get; set; } = 0.02f;

        public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.scenes[buildIndex] = (name, build);

        public static void RunSeconds(float realSeconds) => RunFrames((int)Math.Ceiling(realSeconds / FrameTime - 1e-4));

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and resets Time; registered scenes stay.</summary>
        public static void Reset()
        {
            SceneManager.pending.Clear();
            for (int i = 0; i < 10 && GameObject.all.Count > 0; i++)
                foreach (var g in GameObject.all.ToArray()) if (!g.destroyed) g.DestroyTree(true);
            GameObject.all.Clear();
            Object.pendingDestroy.Clear();
            Coroutine.running.Clear();
            MonoBehaviour.registry.Clear();
            Time.Reset();
            SceneManager.active = new Scene(0);
        }

        static void Frame()
        {
            Time.frameCount++;
            Time.rt += FrameTime;
            // Each frame advances by the fixed FrameTime, not by measured real time as Unity's
            // deltaTime does.
            Time.dt = FrameTime * Time.timeScale;
            Time.t += Time.dt;
            SceneManager.ProcessPending();
            for (bool any = true; any;)
            {
                any = false;
                foreach (var mb in MonoBehaviour.registry.ToArray())
                    if (!mb.started && mb.live && !mb.destroyed) { mb.started = any = true; Messages.Call(mb, "Start", null); }
            }
            // Fixed steps are not capped per frame, unlike Unity, which limits catch-up with
            // Time.maximumDeltaTime. A large FrameTime runs every owed fixed step.
            while (Time.fixedDeltaTime > 0 && Time.ft + Time.fixedDeltaTime <= Time.t + 1e-6)
            {
                Time.ft += Time.fixedDeltaTime;
                Time.inFixed = true;
                Pass("FixedUpdate");
                Physics.Step();
                Coroutine.Run(1);
                Time.inFixed = false;
            }
            Pass("Update");
            Coroutine.Run(0);
            Pass("LateUpdate");
            Coroutine.Run(2);
            Object.ProcessDestroys(false);
            MonoBehaviour.registry.RemoveAll(m => m.destroyed);
        }

        static void Pass(string message)
        {
            foreach (var mb in MonoBehaviour.registry.ToArray())
                if (mb.started && mb.live && !mb.destroyed) Messages.Call(mb, message, null);
        }
    }
}
