// Stand-in for Unity's cameras, renderers, textures, sprites, audio, particles and animator: no renderer, blank images, silent clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        internal bool isMain;

        public RenderTexture targetTexture;

        /// <summary>The first enabled, active camera marked as the main one.</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                foreach (Camera c in all)
                    if (c.isMain && c.enabled && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }

        /// <summary>Draws nothing: the image stays blank.</summary>
        public void Render() { }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) { this.name = name; }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        bool instanced;

        /// <summary>The renderer's own copy of its material, made at first use as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }

        /// <summary>Nothing is drawn here, so the pixels read stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>A real PNG of the blank (transparent black) image.</summary>
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            var raw = new byte[(width * 4 + 1) * height];
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            WriteInt(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(b, 8 + data.Length, (int)~crc);
            s.Write(b);
        }
    }

    public class RenderTexture : Object
    {
        /// <summary>
        /// depth is ignored and no buffer is made, while Unity uses it as the depth buffer's bit
        /// count.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

        public static RenderTexture active { get; set; }
        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        internal Sprite(string name) { this.name = name; }

        /// <summary>
        /// All three arguments are ignored: every sprite is named sprite and has no texture, while
        /// Unity's shows the given rectangle of the texture around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite("sprite"); }
    }

    public class AudioClip : Object
    {
        internal readonly float length;

        /// <summary>A silent clip of the given length.</summary>
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        double startedAt;

        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        void OnDisable() { playing = false; }

        public void Play()
        {
            playing = true;
            startedAt = Time.now;
        }

        public void Stop() { playing = false; }

        /// <summary>Plays until stopped or, when not looping, until the clip's length has passed.</summary>
        public bool isPlaying
        {
            get { return playing && clip != null && (loop || (Time.now - startedAt) * Math.Abs(pitch) < clip.length); }
        }
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public bool emissionEnabled = true;
        internal int emitted;
        internal bool playing;

        public struct MainModule
        {
            internal ParticleSystem system;
            public Color startColor { set { system.startColor = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        public MainModule main { get { return new MainModule { system = this }; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public void Play() { playing = true; }
        /// <summary>
        /// Only adds to a counter and no particles appear, whereas Unity spawns count particles.
        /// </summary>
        public void Emit(int count) { emitted += count; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal readonly List<string> triggers = new List<string>();

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        /// <summary>
        /// Only appends the name to triggers; there is no state machine here to consume it as
        /// Unity's Animator does.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(name); }
    }
}
