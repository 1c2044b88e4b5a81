// Stand-in for the Unity engine: rendering, animation, sound and physics components. They keep what is set on
// them and report it back; nothing is drawn, played or simulated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public Color backgroundColor = Color.black;
        public float depth;
        public int cullingMask = -1;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // Camera.main: the enabled camera tagged MainCamera; where the unwritten scene held none, a placeholder camera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in StandInEngine.SceneObjects())
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera c = go.FindOwn(typeof(Camera)) as Camera;
                        if (!ReferenceEquals(c, null) && c.enabled)
                        {
                            return c;
                        }
                    }
                }
                GameObject made = GameObject.MakePlaceholder("Main Camera", null, false);
                made.tag = "MainCamera";
                return made.GetComponent<Camera>();
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        // The screen is the world seen through an identity camera: screen points are world points.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // This matches the identity screen mapping above. For example, viewport (0.5, 0.5, z)
            // on an 800 by 600 screen gives world (400, 300, z). Unity projects through the
            // camera's view instead.
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public int sortingLayerID;
        public Material sharedMaterial;
        public Material[] sharedMaterials = new Material[0];
        public bool isVisible = true;
        Bounds? boundsSet;

        // In world space: where nothing set them, an empty box where the object stands.
        public Bounds bounds
        {
            get { return boundsSet ?? new Bounds(transform.position, Vector3.zero); }
            set { boundsSet = value; }
        }

        public Material material
        {
            // This returns the shared material itself, created on first use if missing, so changes
            // reach every holder of that material. Unity gives each renderer its own copy here,
            // and materials likewise returns copies, not the shared array.
            get
            {
                if (ReferenceEquals(sharedMaterial, null))
                {
                    sharedMaterial = new Material((Shader)null);
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh = new Mesh();

        /// <summary>
        /// The mesh returned is the shared mesh itself, so edits reach every filter holding it;
        /// Unity copies the mesh on first access. A new filter here already holds an empty mesh,
        /// where Unity's holds none.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public partial class Mesh : Object
    {
        public Bounds bounds;
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
        }
    }

    public partial class Shader : Object
    {
        public static Shader Find(string name)
        {
            // This never returns null: any name gives a new shader with that name. Unity returns
            // null for a shader it cannot find.
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public int renderQueue;

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (KeyValuePair<string, object> p in source.properties)
            {
                properties[p.Key] = p.Value;
            }
        }

        public Material(string contents)
        {
        }

        // Every property a material is asked about is there, as the shader would have declared it.
        public bool HasProperty(string propertyName)
        {
            return true;
        }

        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public void SetInt(string propertyName, int value) { properties[propertyName] = value; }
        public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
        public void SetMatrix(string propertyName, Matrix4x4 value) { properties[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
        public void SetBuffer(string propertyName, ComputeBuffer value) { properties[propertyName] = value; }
        public void SetTextureOffset(string propertyName, Vector2 value) { properties[propertyName + "_ST_offset"] = value; }
        public void SetTextureScale(string propertyName, Vector2 value) { properties[propertyName + "_ST_scale"] = value; }

        T Get<T>(string propertyName, T fallback)
        {
            object v;
            // A value only comes back through a getter of the same stored type. For example,
            // SetInt("_X", 3) followed by GetFloat("_X") gives 0 here, and SetVector followed by
            // GetColor gives white. In Unity, ints are kept as floats and colours share storage
            // with vectors, so both would read back the stored value.
            return properties.TryGetValue(propertyName, out v) && v is T ? (T)v : fallback;
        }

        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public int GetInt(string propertyName) { return Get(propertyName, 0); }
        public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
        public Matrix4x4 GetMatrix(string propertyName) { return Get(propertyName, Matrix4x4.identity); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST_offset", Vector2.zero); }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST_scale", Vector2.one); }
    }

    public partial class ComputeBuffer : IDisposable
    {
        public int count;
        public int stride;
        Array data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(Array data)
        {
            // This keeps the caller's array itself, not a copy, so later writes to that array show
            // up in GetData; Unity copies the data into the buffer.
            this.data = data;
        }

        public void GetData(Array data)
        {
            if (this.data != null)
            {
                Array.Copy(this.data, data, Math.Min(this.data.Length, data.Length));
            }
        }

        public void Release()
        {
            data = null;
        }

        public void Dispose()
        {
            Release();
        }
    }

    public partial class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format = TextureFormat.ARGB32;
        byte[] encoded;

        Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture read as clear here; Unity clamps or repeats them
            // according to the wrap mode.
            return x >= 0 && y >= 0 && x < width && y < height ? pixels[y * width + x] : Color.clear;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        // Keeps the bytes; reads the size of a PNG header, else leaves the size as it is.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            encoded = data;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                Resize(w, h);
                return true;
            }
            // No pixels are decoded: after a PNG only the size changes and every pixel is clear,
            // and a JPEG returns true while keeping the old size. Unity decodes the image into the
            // texture.
            return data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8;
        }

        public byte[] EncodeToPNG()
        {
            // This gives back the bytes last passed to LoadImage, or an empty array if there were
            // none, so SetPixels changes never appear in the result. Unity encodes the current
            // pixels.
            return encoded ?? new byte[0];
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;

        public Bounds bounds
        {
            // The box is centred at the origin whatever the pivot is. For example, a 200 by 100
            // rect at 100 pixels per unit gives a size of (2, 1, 0) centred on zero; in Unity a
            // bottom-left pivot would centre it at (1, 0.5).
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            return s;
        }
    }

    public partial class ParticleSystem : Component
    {
        public float duration = 5f;
        public float emissionRate = 10f;
        public float gravityModifier;
        public bool loop = true;
        public float playbackSpeed = 1f;
        public bool playOnAwake = true;
        public uint randomSeed;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public Color startColor = Color.white;
        public bool enableEmission = true;
        bool playing;
        Particle[] alive = new Particle[0];

        public bool isPlaying
        {
            get { return playing; }
        }

        public bool isStopped
        {
            get { return !playing; }
        }

        public int particleCount
        {
            get { return alive.Length; }
        }

        public void Play()
        {
            playing = true;
        }

        public void Play(bool withChildren)
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Stop(bool withChildren)
        {
            playing = false;
        }

        public void Pause()
        {
            // Pausing clears the same flag as stopping, so isStopped reads true after Pause. Unity
            // reports a paused system as paused, not stopped.
            playing = false;
        }

        public void Clear()
        {
            alive = new Particle[0];
        }

        /// <summary>
        /// Emitted particles never age or die here, and Play emits nothing, so particleCount only
        /// drops through Clear or SetParticles. For example, Emit(3) twice gives a count of 6 that
        /// stays there. In Unity particles die when their lifetime ends.
        /// </summary>
        public void Emit(int count)
        {
            Particle[] more = new Particle[alive.Length + Math.Max(0, count)];
            Array.Copy(alive, more, alive.Length);
            for (int i = alive.Length; i < more.Length; i++)
            {
                more[i].position = transform.position;
                more[i].lifetime = startLifetime;
                more[i].startLifetime = startLifetime;
                more[i].color = startColor;
                more[i].size = startSize;
            }
            alive = more;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, alive.Length);
            Array.Copy(alive, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            alive = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, alive, alive.Length);
        }

        public partial struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float lifetime;
            public float startLifetime;
            public float size;
            public float rotation;
            public Color32 color;
        }
    }

    public partial class ParticleEmitter : Component
    {
        public bool emit = true;
        public float minEmission;
        public float maxEmission;
        public int particleCount;

        public void Emit()
        {
        }

        public void Emit(int count)
        {
        }

        public void ClearParticles()
        {
        }
    }

    public partial class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public bool legacy = true;
    }

    public partial class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public float weight;
        public bool enabled;
        public WrapMode wrapMode;

        public float length
        {
            get { return clip == null ? 0f : clip.length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public partial class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        AnimationState playing;

        public AnimationState this[string name]
        {
            get { return states.Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(new AnimationState { clip = clip, name = newName });
        }

        public void RemoveClip(string clipName)
        {
            states.RemoveAll(s => s.name == clipName);
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public bool isPlaying
        {
            get { return playing != null; }
        }

        public bool IsPlaying(string name)
        {
            return playing != null && playing.name == name;
        }

        // No animation runs: a clip that is played is finished at once.
        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                return false;
            }
            s.enabled = true;
            s.time = 0f;
            return true;
        }

        public bool Play(string animation, PlayMode mode)
        {
            // The mode is ignored: other states keep their enabled flag. With Unity's default
            // mode, the other animations in the layer are stopped.
            return Play(animation);
        }

        public bool Play(string animation, AnimationPlayMode mode)
        {
            return Play(animation);
        }

        public bool Play(PlayMode mode)
        {
            return Play();
        }

        public AnimationState PlayQueued(string animation)
        {
            // This plays the named state at once instead of queueing it after the current one as
            // Unity does.
            Play(animation);
            return this[animation];
        }

        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            return PlayQueued(animation);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            return PlayQueued(animation);
        }

        public void CrossFade(string animation)
        {
            Play(animation);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void Blend(string animation, float targetWeight, float fadeLength)
        {
        }

        public void Stop()
        {
            playing = null;
            foreach (AnimationState s in states)
            {
                s.enabled = false;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
            }
        }

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        /// <summary>
        /// A trigger here is stored as true and stays set until ResetTrigger, because no state
        /// machine consumes it; GetBool also reads it back as true. Names are never checked against
        /// declared parameters, and a value of another type reads as the default.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void Play(string stateName) { parameters["state"] = stateName; }

        public bool GetBool(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is bool && (bool)v;
        }

        public int GetInteger(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0;
        }

        public float GetFloat(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f;
        }
    }

    public partial class AudioClip : Object
    {
        public float length;
        public int samples;
        public int channels = 1;
        public int frequency = 44100;
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool playOnAwake = true;
        public float time;
        public int priority = 128;
        bool playing;

        // Nothing sounds: a looping source plays until stopped, a single clip ends at once.
        public bool isPlaying
        {
            // As the code stands, a non-looping clip with a positive length reads as playing until
            // Stop or Pause. Only a clip of length zero reads as ended at once. Unity ends a
            // non-looping clip after its length.
            get { return playing && (loop || clip == null || clip.length > 0f); }
        }

        public void Play()
        {
            playing = true;
            time = 0f;
        }

        public void Play(ulong delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            playing = false;
        }

        public void Pause()
        {
            playing = false;
        }
    }

    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>Stand-in: the world area this collider answers OverlapPoint for; the scene files that gave shapes are not written.</summary>
        public Rect? HitArea;

        public bool OverlapPoint(Vector2 point)
        {
            return HitArea.HasValue && enabled && gameObject.activeInHierarchy && HitArea.Value.Contains(point);
        }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, HitArea.HasValue ? new Vector3(HitArea.Value.width, HitArea.Value.height, 0f) : Vector3.zero); }
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public partial class PolygonCollider2D : Collider2D
    {
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public partial class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
        public Rigidbody2D rigidbody;

        public Transform transform
        {
            get { return gameObject == null ? null : gameObject.transform; }
        }
    }

    public partial class Rigidbody2D : Component
    {
        public float angularVelocity;
        public Vector2 velocity;
        public bool isKinematic;
        public float mass = 1f;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool fixedAngle;
        bool sleeping;

        public bool IsSleeping()
        {
            return sleeping;
        }

        public bool IsAwake()
        {
            return !sleeping;
        }

        public void Sleep()
        {
            sleeping = true;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        // No simulation: a force changes the velocity at once (impulse) and nothing moves it.
        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            sleeping = false;
            // Only an impulse changes the velocity, by force divided by mass; for example, an
            // impulse of (10, 0) on a mass of 2 adds (5, 0). With ForceMode2D.Force the body is
            // only woken and its velocity stays as it was, whereas Unity applies the force over
            // the next physics step.
            if (mode == ForceMode2D.Impulse && mass > 0f)
            {
                velocity += force / mass;
            }
        }

        public void AddTorque(float torque)
        {
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public float mass = 1f;
        bool sleeping;

        public bool IsSleeping()
        {
            return sleeping;
        }

        public void AddForce(Vector3 force)
        {
            // The force is dropped here: the body is only woken and its velocity is unchanged.
            // Unity applies the force in the next physics step.
            sleeping = false;
        }

        public void Sleep()
        {
            sleeping = true;
        }

        public void WakeUp()
        {
            sleeping = false;
        }
    }
}
