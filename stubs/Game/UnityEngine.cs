// Stand-in for the game's UnityEngine: only what PhysicsRemover and the example host use. Objects, components,
// transforms and box colliders for aiming; no simulation and no rendering (the engine is not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : z;
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }
        public float magnitude => MathF.Sqrt(Dot(this, this));
        /// <summary>
        /// Only an exactly zero vector maps to zero here, whereas Unity also returns zero for
        /// vectors whose length falls below a tiny threshold.
        /// </summary>
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = from.normalized; to = to.normalized;
            float d = Vector3.Dot(from, to);
            if (d < -0.9999f) return new Quaternion(0, 1, 0, 0); // half turn about up
            Vector3 c = Vector3.Cross(from, to);
            float n = MathF.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + (1 + d) * (1 + d));
            return new Quaternion(c.x / n, c.y / n, c.z / n, (1 + d) / n);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color red => new(1, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color yellow => new(1, 0.92f, 0.016f);
        public static Color cyan => new(0, 1, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f);
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public float SqrDistance(Vector3 p)
        {
            float sum = 0;
            for (int i = 0; i < 3; i++)
            {
                float d = Math.Max(Math.Max(min[i] - p[i], 0), p[i] - max[i]);
                sum += d * d;
            }
            return sum;
        }
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool destroyed;
        public virtual string name { get; set; } = string.Empty;
        public int GetInstanceID() => _id;

        // Immediate here; Unity destroys at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                go.transform.SetParent(null);
                GameObject.Live.Remove(go);
                foreach (var c in go.components) c.destroyed = true;
            }
            else if (obj is Component comp)
            {
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj) => ((obj as Component)?.gameObject ?? (GameObject)obj).kept = true;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object? a, Object? b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T? GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T? GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
    }

    public enum PrimitiveType { Sphere }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal readonly List<Component> components = new();
        internal bool kept;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T? GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T? GetComponentInParent<T>() where T : Component
        {
            for (Transform? t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            transform.SelfAndDescendants().Select(t => t.gameObject)
                .Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<SphereCollider>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // An active object by name, or by its "root/child/grandchild" path.
        public static GameObject? Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (var go in Live.Where(g => g.activeInHierarchy && g.name == parts[0]))
            {
                if (parts.Length == 1) return go;
                if (go.transform.parent == null && go.transform.Find(string.Join("/", parts.Skip(1))) is { } t && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public sealed class Transform : Component
    {
        private Vector3 _position;
        internal readonly List<Transform> children = new();
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform? parent { get; private set; }

        // Moving a transform carries its children along.
        public Vector3 position
        {
            get => _position;
            set { var delta = value - _position; foreach (var t in SelfAndDescendants()) t._position += delta; }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            // Only this transform turns; its children keep their positions and rotations, whereas
            // in Unity they turn with their parent.
            set => rotation = Quaternion.FromToRotation(Vector3.forward, value);
        }

        public void SetParent(Transform? newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform? Find(string path)
        {
            Transform? current = this;
            foreach (var part in path.Split('/'))
                current = current?.children.FirstOrDefault(c => c.name == part);
            return current;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform? t = this; t != null; t = t.parent)
                if (t == other) return true;
            return false;
        }

        internal IEnumerable<Transform> SelfAndDescendants() => children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => new(transform.position + center, size);
    }

    // Hit as its bounding box.
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// Only localScale.x scales the radius, and parents' scales are ignored; Unity scales the
        /// radius by the largest axis of the world scale.
        /// </summary>
        public override Bounds bounds => new(transform.position, Vector3.one * (2 * radius * transform.localScale.x));
    }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    /// <summary>
    /// Only holds settings: nothing here moves a body or applies gravity, whereas Unity's physics
    /// steps change position and velocity.
    /// </summary>
    public class Rigidbody : Component
    {
        private bool _sleeping;
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public RigidbodyConstraints constraints;
        public Vector3 velocity, angularVelocity;
        public void Sleep() => _sleeping = true;
        public void WakeUp() => _sleeping = false;
        public bool IsSleeping() => _sleeping;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new() { ["Default"] = 0, ["Player"] = 8, ["NoCollide"] = 9 };
        public static int NameToLayer(string name) => Layers.TryGetValue(name, out int layer) ? layer : -1;
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Candidates(int mask) =>
            GameObject.Live.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);

        // The nearest collider the ray enters within the distance; a ray starting inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hit = default;
            direction = direction.normalized;
            foreach (var col in Candidates(layerMask))
            {
                Bounds b = col.bounds;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                Vector3 normal = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    // Every collider is tested as its axis-aligned bounds, so a rotated box or a
                    // sphere is hit at its enclosing box, and the query argument is ignored. Unity
                    // tests each collider's true shape.
                    float t1 = (b.min[i] - origin[i]) / direction[i], t2 = (b.max[i] - origin[i]) / direction[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; normal = Vector3.zero; normal[i] = direction[i] > 0 ? -1 : 1; }
                    far = Math.Min(far, t2);
                }
                if (near < 0 || near > far || near > maxDistance || (hit.collider != null && near >= hit.distance)) continue;
                hit = new RaycastHit { point = origin + direction * near, normal = normal, distance = near, collider = col };
            }
            return hit.collider != null;
        }

        /// <summary>
        /// Overlap is measured against each collider's axis-aligned bounds rather than its true
        /// shape as in Unity, and the query argument is ignored.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction query) =>
            Candidates(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        // Set by the host: the keys pressed down in this frame.
        public static readonly HashSet<KeyCode> KeysDown = new();
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }

    public sealed class Shader : Object
    {
        // The game's unlit shaders and the colour properties each has.
        private static readonly Dictionary<string, string[]> Known = new()
        {
            ["Universal Render Pipeline/Unlit"] = new[] { "_BaseColor", "_EmissionColor" },
            ["Unlit/Color"] = new[] { "_Color" },
        };
        internal string[] properties = Array.Empty<string>();
        /// <summary>
        /// Returns null for any name outside this two-entry table and a new Shader on each call,
        /// whereas Unity finds any shader included in the build.
        /// </summary>
        public static Shader? Find(string name) => Known.TryGetValue(name, out var props) ? new Shader { name = name, properties = props } : null;
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new();
        public Shader shader { get; }
        public Material(Shader shader) { this.shader = shader; }
        public bool HasProperty(string property) => shader.properties.Contains(property);
        public void SetColor(string property, Color color) => _colors[property] = color;
        public Color GetColor(string property) => _colors.TryGetValue(property, out var c) ? c : default;
    }

    public abstract class Renderer : Component
    {
        public bool enabled = true;
        public Material material = null!;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public float startWidth, endWidth;
        public bool useWorldSpace;
        public Color startColor, endColor;
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }
}

namespace UnityEngine.Rendering
{
    // The namespace that LaserVisualizer imports; nothing of it is used.
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        // The live root objects of the scene, less those kept by DontDestroyOnLoad.
        public GameObject[] GetRootGameObjects() =>
            GameObject.Live.Where(g => g.transform.parent == null && !g.kept).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => default;
    }
}
