// Stand-in for the Unity engine (UnityEngine): Camera, Material, Shader, Sprite, Mesh, renderers, ParticleSystem (data holders; nothing is drawn). Not Unity's code; written from what src calls.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }
    public enum RenderingPath { UsePlayerSettings = -1 }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

        /// <summary>First enabled Camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.all)
                    if (go != null && go.activeInHierarchy && go.CompareTag("MainCamera"))
                        foreach (var c in go.GetComponents<Camera>())
                            if (c.enabled) return c;
                return null;
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>Shaders are known by name only: any name gives a Shader with that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; name = source.name; }
    }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [System.NonSerialized] Material instance; // the copy made by the material getter

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { var m = (Material[])sharedMaterials.Clone(); if (m.Length == 0) m = new Material[1]; m[0] = value; sharedMaterials = m; }
        }

        /// <summary>As Unity: the first get replaces the shared material with this renderer's own copy.</summary>
        public Material material
        {
            get
            {
                var s = sharedMaterial;
                if (s == null || ReferenceEquals(s, instance)) return s;
                instance = new Material(s) { name = s.name + " (Instance)" };
                sharedMaterial = instance;
                return instance;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer { }

    /// <summary>Plays for main.duration seconds of game time (or until Stop when looping). No particles are made.</summary>
    public class ParticleSystem : Component
    {
        float duration = 5f;
        bool looping = true;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startedAt;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public float duration { get => system.duration; set => system.duration = value; }
        }

        public MainModule main => new MainModule(this);
        public bool isPlaying => playing && (looping || Time.time - startedAt < duration);
        public void Play() { if (!isPlaying) { playing = true; startedAt = Time.time; } }
        public void Stop() => playing = false;
    }
}
