// Stand-in for the Unity engine: the objects, components and values that the plug-in calls, with
// Unity's arithmetic for transforms, vectors and quaternions so that every position it computes
// holds. It renders nothing and simulates no particles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; } = "";

        // Unity compares a destroyed object equal to null, which the plug-in's null checks rely on.
        public static bool operator ==(Object? a, Object? b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here, unlike
        /// Unity, whose Equals treats destroyed objects as == does.
        /// </summary>
        public override bool Equals(object? other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        // Destruction is immediate here, where Unity waits for the end of the frame.
        public static void Destroy(Object? obj)
        {
            if (obj != null)
                obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() => destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the scripts of the
        /// object and its children when their active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is ParticleSystem)
                AddComponent<ParticleSystemRenderer>();
            // Only Awake runs in this stub, even on an inactive object; Unity calls none of these
            // while the object is inactive, and on an active one also calls OnEnable at once and
            // Start before the script's first Update.
            component.Call("Awake");
            return component;
        }

        public T? GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // The host runs a script message, such as Update, on every component through this.
        public void SendMessage(string methodName)
        {
            // A message that no component has is passed over silently here, where Unity by default
            // logs an error when no receiver is found.
            foreach (Component component in components.ToArray())
                component.Call(methodName);
        }

        internal override void OnDestroyed()
        {
            transform.SetParent(null, false);
            foreach (Transform child in transform.children.ToArray())
                Destroy(child.gameObject);
            foreach (Component component in components.ToArray())
                Destroy(component);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) where T : Component => (component = GetComponent<T>()!) != null;

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            if (includeInactive || node.gameObject.activeInHierarchy)
                found.AddRange(node.gameObject.components.OfType<T>());
            foreach (Transform child in node.children)
                Collect(child, includeInactive, found);
        }

        // Unity finds a script's messages by name, private ones included.
        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal override void OnDestroyed()
        {
            Call("OnDestroy");
            gameObject.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform? parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = new Quaternion(0f, 0f, 0f, 1f);
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        // Scale, then rotation, then translation, then the parent's; System.Numerics multiplies
        // row vectors, so the matrices stand in that order.
        private Numerics.Matrix4x4 World =>
            Numerics.Matrix4x4.CreateScale(localScale.Num) * Numerics.Matrix4x4.CreateFromQuaternion(localRotation.Num)
            * Numerics.Matrix4x4.CreateTranslation(localPosition.Num) * (parent == null ? Numerics.Matrix4x4.Identity : parent.World);
        private Numerics.Matrix4x4 Inverse => Numerics.Matrix4x4.Invert(World, out Numerics.Matrix4x4 inverse) ? inverse : default;

        public Vector3 position => Vector3.From(World.Translation);
        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        // Only local values are kept, whatever worldPositionStays says: every caller passes false.
        public void SetParent(Transform? newParent, bool worldPositionStays)
        {
            // With worldPositionStays true, Unity rewrites the local position, rotation and scale
            // so that the world ones stay; this stub keeps the local values either way.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform? Find(string path)
        {
            Transform? node = this;
            foreach (string part in path.Split('/'))
                node = node?.children.Find(child => child.name == part);
            return node;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform? node = this; node != null; node = node.parent)
                if (node == other)
                    return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 point) => Vector3.From(Numerics.Vector3.Transform(point.Num, World));
        public Vector3 TransformVector(Vector3 vector) => Vector3.From(Numerics.Vector3.TransformNormal(vector.Num, World));
        public Vector3 InverseTransformPoint(Vector3 point) => Vector3.From(Numerics.Vector3.Transform(point.Num, Inverse));
        public Vector3 InverseTransformVector(Vector3 vector) => Vector3.From(Numerics.Vector3.TransformNormal(vector.Num, Inverse));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.From(Numerics.Quaternion.Conjugate(rotation.Num)) * direction;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public Vector3 normalized => Num.Length() > 1e-5f ? From(Numerics.Vector3.Normalize(Num)) : default;
        internal Numerics.Vector3 Num => new Numerics.Vector3(x, y, z);

        internal static Vector3 From(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.Num + b.Num);
        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.Num - b.Num);
        public static Vector3 operator *(Vector3 v, float d) => From(v.Num * d);
        public static Vector3 operator *(float d, Vector3 v) => From(v.Num * d);

        public static float Dot(Vector3 a, Vector3 b) => Numerics.Vector3.Dot(a.Num, b.Num);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => From(Numerics.Vector3.Lerp(a.Num, b.Num, Mathf.Clamp01(t)));

        /// <summary>
        /// Only the format overload exists, so a Vector3 put into a string without a format prints
        /// its type name here, where Unity prints the components in parentheses.
        /// </summary>
        public string ToString(string format) => Format.Join(format, x, y, z);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        internal Numerics.Quaternion Num => new Numerics.Quaternion(x, y, z, w);

        // Unity's Euler order: z, then x, then y, in degrees from 0 to 360.
        internal Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f))),
            Degrees(MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y))),
            Degrees(MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))));

        private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        internal static Quaternion From(Numerics.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

        public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.Num * b.Num);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(Numerics.Vector3.Transform(v.Num, q.Num));

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => From(Numerics.Quaternion.Slerp(a.Num, b.Num, Mathf.Clamp01(t)));

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Numerics.Vector3 from = Numerics.Vector3.Normalize(fromDirection.Num);
            Numerics.Vector3 to = Numerics.Vector3.Normalize(toDirection.Num);
            float dot = Numerics.Vector3.Dot(from, to);
            if (dot > -0.99999f)
                return From(Numerics.Quaternion.Normalize(new Numerics.Quaternion(Numerics.Vector3.Cross(from, to), 1f + dot)));
            // Opposite directions: half a turn about any axis square to them.
            Numerics.Vector3 axis = Numerics.Vector3.Cross(Numerics.Vector3.UnitX, from);
            if (axis.LengthSquared() < 1e-6f)
                axis = Numerics.Vector3.Cross(Numerics.Vector3.UnitY, from);
            return From(Numerics.Quaternion.CreateFromAxisAngle(Numerics.Vector3.Normalize(axis), MathF.PI));
        }

        /// <summary>
        /// As with Vector3, only the format overload gives the components; without a format the
        /// type name is printed here, unlike Unity.
        /// </summary>
        public string ToString(string format) => Format.Join(format, x, y, z, w);
    }

    internal static class Format
    {
        internal static string Join(string format, params float[] values) => "(" + string.Join(", ", values.Select(value => value.ToString(format, CultureInfo.InvariantCulture))) + ")";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class ColorUtility
    {
        // #RGB, #RGBA, #RRGGBB and #RRGGBBAA; a missing alpha is opaque.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            // Only strings that start with # are parsed here; Unity also accepts a set of color
            // names, such as red or blue.
            color = default;
            if (htmlString == null || !htmlString.StartsWith("#"))
                return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(digit => new string(digit, 2)));
            if (hex.Length == 6)
                hex += "FF";
            if (hex.Length != 8 || !hex.All(Uri.IsHexDigit))
                return false;
            uint rgba = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
            return true;
        }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 center { get; }
        public Vector3 extents { get; }
        public Vector3 max => center + extents;
    }

    public sealed class Mesh : Object
    {
        private int[][] triangles = [];

        /// <summary>
        /// The array is stored and returned as it is; Unity copies it both ways, so changing the
        /// returned array here alters the mesh, unlike in Unity.
        /// </summary>
        public Vector3[] vertices { get; set; } = [];
        public int vertexCount => vertices.Length;
        public Bounds bounds { get; private set; }

        public int subMeshCount
        {
            get => triangles.Length;
            set => Array.Resize(ref triangles, value);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            this.triangles[submesh] = triangles;
            if (calculateBounds)
                RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            Numerics.Vector3 min = vertices.Length == 0 ? default : vertices[0].Num;
            Numerics.Vector3 max = min;
            foreach (Vector3 vertex in vertices)
            {
                min = Numerics.Vector3.Min(min, vertex.Num);
                max = Numerics.Vector3.Max(max, vertex.Num);
            }
            bounds = new Bounds(Vector3.From((min + max) / 2f), Vector3.From(max - min));
        }

        // Normals only light the mesh, and nothing is rendered here.
        public void RecalculateNormals()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh? sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Bounds localBounds { get; set; }
        public Material? sharedMaterial { get; set; }
        public Material[]? sharedMaterials { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = [];
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public sealed class Shader : Object
    {
        private static readonly List<Shader> available = new List<Shader>();

        // Making a shader makes it available to Find, as the shaders that the game ships are.
        public Shader(string name)
        {
            this.name = name;
            available.Add(this);
        }

        /// <summary>
        /// Always true in this stub, where Unity reports whether the shader can run on the graphics
        /// hardware.
        /// </summary>
        public bool isSupported => true;

        public static Shader? Find(string name) => available.Find(shader => shader.name == name);
    }

    // Nothing is rendered here, so what a material is given is not kept.
    public sealed class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; }
        public int renderQueue { get; set; }

        public void SetColor(string name, Color value)
        {
        }

        public void SetFloat(string name, float value)
        {
        }

        public void SetTexture(string name, Texture2D value)
        {
        }

        public void SetOverrideTag(string tag, string value)
        {
        }

        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    // Nothing is rendered here, so the pixels are not kept.
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        public void SetPixels32(Color32[] colors)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        // The host sets its main camera here.
        public static Camera? main { get; set; }
    }

    public static class Time
    {
        // The host advances both each frame.
        public static float deltaTime { get; set; }
        public static float unscaledTime { get; set; }
    }

    public sealed class AnimationCurve
    {
        private readonly float[] keys;

        private AnimationCurve(params float[] keys) => this.keys = keys;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = [];
        public GradientAlphaKey[] alphaKeys = [];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local
    }

    public enum ParticleSystemRenderMode
    {
        Billboard
    }

    public sealed class ParticleSystem : Component
    {
        // Unity's modules are structs that write through to the system; classes keep the values here.
        public MainModule main { get; } = new MainModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Plays this system only, and a system never starts by itself here, whatever playOnAwake
        /// says; Unity plays child systems too by default and starts a playOnAwake system when its
        /// object becomes active.
        /// </summary>
        public void Play() => isPlaying = true;

        // No particles are simulated, so clearing leaves nothing behind either way.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public AnimationCurve? curve;

            public MinMaxCurve(float constant) : this(constant, constant)
            {
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this(multiplier) => this.curve = curve;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public sealed class MainModule
        {
            public bool playOnAwake = true;
            public bool loop = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startRotation;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startLifetime = 5f;
            public Color startColor = Color.white;
            public int maxParticles = 1000;
        }

        public sealed class ShapeModule
        {
            public bool enabled = true;
        }

        public sealed class EmissionModule
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public Gradient color = new Gradient();
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x;
            public MinMaxCurve y;
            public MinMaxCurve z;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Transparent = 3000
    }

    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
