// Stand-in for the Unity engine (UnityEngine, .Rendering, .UI, .EventSystems), written for this project: only
// what the plug-in calls, real maths, and a frame loop (Engine) for example/ and the tests. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default; public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0); public static Vector3 down => new(0, -1, 0);
        public static Vector3 right => new(1, 0, 0); public static Vector3 left => new(-1, 0, 0);
        public static Vector3 forward => new(0, 0, 1); public static Vector3 back => new(0, 0, -1);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        /// <summary>
        /// Any index other than 0 or 1 gives z, whereas Unity's indexer throws for indices outside
        /// 0 to 2.
        /// </summary>
        internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => n.sqrMagnitude < 1e-12f ? v : v - n * (Dot(v, n) / n.sqrMagnitude);
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Min(Vector3 a, Vector3 b) => new(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        // v + w t + u × t, with u the vector part and t = 2 u × v.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        { Vector3 u = new(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2; return v + t * q.w + Vector3.Cross(u, t); }
        internal static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        { Vector3 a = axis.normalized * MathF.Sin(angle * MathF.PI / 360); return new(a.x, a.y, a.z, MathF.Cos(angle * MathF.PI / 360)); }
        // Yaw, then pitch: upwards is taken as Vector3.up, which every caller passes.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards = default)
        { Vector3 f = forward.normalized; return AngleAxis(MathF.Atan2(f.x, f.z) * 180 / MathF.PI, Vector3.up) * AngleAxis(-MathF.Asin(f.y) * 180 / MathF.PI, Vector3.right); }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents; public Vector3 max => center + extents;
        public void Encapsulate(Vector3 point)
        { Vector3 low = Vector3.Min(min, point), high = Vector3.Max(max, point); center = (low + high) * 0.5f; extents = (high - low) * 0.5f; }
        // Slab test; a zero direction gives infinities that keep or reject the ray.
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float a = (min[i] - ray.origin[i]) / ray.direction[i], b = (max[i] - ray.origin[i]) / ray.direction[i];
                near = MathF.Max(near, MathF.Min(a, b)); far = MathF.Min(far, MathF.Max(a, b));
            }
            distance = MathF.Max(near, 0);
            return far >= distance;
        }
        internal Bounds To(Transform t)
        {
            Bounds world = new(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                world.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return world;
        }
    }

    public struct Rect { public float x, y, width, height; public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; } }
    public struct Color { public float r, g, b, a; public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; } }
    public struct Color32 { public byte r, g, b, a; public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; } }

    public static class Mathf
    {
        public static float Abs(float f) => MathF.Abs(f); public static float Min(float a, float b) => MathF.Min(a, b);
        public static float DeltaAngle(float current, float target) { float d = ((target - current) % 360 + 360) % 360; return d > 180 ? d - 360 : d; }
    }

    /// <summary>
    /// Messages go to the standard output, mixed with the example's output, whereas Unity writes
    /// them to its log.
    /// </summary>
    public static class Debug { public static void Log(object message) => Console.WriteLine(message); public static void LogWarning(object message) => Log(message); }
    public static class Time { public static float realtimeSinceStartup { get; internal set; } }
    public sealed class WaitForSecondsRealtime { internal readonly float until; public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time; }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a is null || b is null ? a?.destroyed != false && b?.destroyed != false : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        // At once; Unity waits for the frame's end.
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is Component c) { c.gameObject.components.Remove(c); if (c is MonoBehaviour) Engine.Call(c, "OnDestroy"); }
            if (obj is not GameObject g) return;
            GameObject.all.Remove(g); g.transform.SetParent(null, false);
            foreach (Object part in g.transform.children.Select(t => (Object)t.gameObject).Concat(g.components).ToArray()) Destroy(part);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            copy.name += "(Clone)"; copy.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>().ToArray()) Engine.Call(b, "Awake");
            return (T)map[original];
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new(source.name) { layer = source.layer };
            Transform from = source.transform, to = copy.transform;
            map[source] = copy; map[from] = to;
            to.SetParent(parent, false); to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            foreach (Component c in source.components.Where(c => c is not Transform))
            {
                // Fields are copied as they are: a field pointing at an object inside the original
                // still points there in the copy, whereas Unity's Instantiate redirects such
                // references to the matching copied object.
                Component d = (Component)c.MemberwiseClone();
                map[c] = d; d.gameObject = copy; copy.components.Add(d); if (d is MonoBehaviour b) b.started = false;
            }
            foreach (Transform child in from.children) Clone(child.gameObject, to, map);
            return copy;
        }

        /// <summary>
        /// Results come in object creation order, then component order; Unity promises no order
        /// under FindObjectsSortMode.None.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => GameObject.all.SelectMany(g => g.components.OfType<T>()).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public enum FindObjectsSortMode { None }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public readonly Transform transform; public int layer;
        public GameObject(string name) { this.name = name; all.Add(this); components.Add(transform = new Transform { gameObject = this }); }
        // Nothing here deactivates an object.
        public bool activeInHierarchy => true;
        public T AddComponent<T>() where T : Component, new() { T c = new() { gameObject = this }; components.Add(c); Engine.Call(c, "Awake"); return c; }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => GetComponent<T>() is T found ? found : transform.parent is null ? default : transform.parent.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition, localScale = Vector3.one; public Quaternion localRotation = Quaternion.identity;
        public Vector3 position { get => parent?.TransformPoint(localPosition) ?? localPosition; set => localPosition = parent?.InverseTransformPoint(value) ?? value; }
        public Quaternion rotation { get => parent is null ? localRotation : parent.rotation * localRotation; set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value; }
        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public void SetParent(Transform parent, bool worldPositionStays)
        { Vector3 p = position; Quaternion r = rotation; this.parent?.children.Remove(this); (this.parent = parent)?.children.Add(this); if (worldPositionStays) SetPositionAndRotation(p, r); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public bool IsChildOf(Transform parent) => this == parent || this.parent is not null && this.parent.IsChildOf(parent);
        public Vector3 TransformPoint(Vector3 point)
        { Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point); return parent is null ? local : parent.TransformPoint(local); }
        public Vector3 InverseTransformPoint(Vector3 point) => Unrotate((parent is null ? point : parent.InverseTransformPoint(point)) - localPosition);
        public Vector3 InverseTransformVector(Vector3 vector) => Unrotate(parent is null ? vector : parent.InverseTransformVector(vector));
        private Vector3 Unrotate(Vector3 v) { v = Quaternion.Inverse(localRotation) * v; return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z); }
    }

    public class Behaviour : Component { public bool enabled = true; public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy; }
    /// <summary>
    /// Returns nothing here, whereas Unity returns a Coroutine handle; the routine's first step
    /// still runs at once, as in Unity.
    /// </summary>
    public class MonoBehaviour : Behaviour { internal bool started; public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine); }

    public sealed class Camera : Behaviour
    {
        public int cullingMask = -1;
        // The first active camera stands for the one tagged MainCamera; the view is 60 degrees high, 16:9.
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.isActiveAndEnabled);
        public Ray ViewportPointToRay(Vector3 point) => new(transform.position,
            transform.rotation * new Vector3((point.x * 2 - 1) * MathF.Tan(MathF.PI / 6) * 16 / 9, (point.y * 2 - 1) * MathF.Tan(MathF.PI / 6), 1));
    }

    public class Renderer : Component
    {
        public bool enabled = true, forceRenderingOff; public ShadowCastingMode shadowCastingMode; public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial { set => sharedMaterials = new[] { value }; }
        /// <summary>
        /// Checks only the main camera's culling mask, not whether the bounds are in view, whereas
        /// Unity's isVisible depends on a camera actually rendering the object.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy && Camera.main is Camera view && (view.cullingMask & (1 << gameObject.layer)) != 0;
        public Bounds bounds => (this is SpriteRenderer s ? s.sprite?.bounds : GetComponent<MeshFilter>()?.sharedMesh?.bounds)
            ?.To(transform) ?? new Bounds(transform.position, Vector3.zero);
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { public Sprite sprite; }
    public sealed class MeshFilter : Component { public Mesh sharedMesh; }
    public class Collider : Component { public bool enabled = true, isTrigger; public PhysicMaterial sharedMaterial; }
    public sealed class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public sealed class MeshCollider : Collider { }
    public sealed class PhysicMaterial : Object { }

    // Only drawing reads triangles and normals: they are held, not computed.
    public sealed class Mesh : Object
    {
        internal Bounds bounds;
        internal readonly Dictionary<int, int[]> submeshes = new();
        public Vector3[] vertices = new Vector3[0], normals; public Vector2[] uv; public Color32[] colors32; public int subMeshCount = 1;
        public int[] triangles { set => submeshes[0] = value; }
        public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = triangles;
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void RecalculateBounds() { bounds = new Bounds(vertices.FirstOrDefault(), Vector3.zero); foreach (Vector3 v in vertices) bounds.Encapsulate(v); }
        public void RecalculateNormals() { }
    }

    public sealed class Shader : Object
    {
        // Built-in shaders with their properties; a test may empty it.
        public static Dictionary<string, string[]> Known = new() { ["Unlit/Color"] = new[] { "_Color" }, ["Unlit/Transparent Cutout"] = new[] { "_MainTex", "_Cutoff" } };
        internal string[] properties;
        /// <summary>
        /// Always true here, whereas in Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported => true;
        public static Shader Find(string name) => Known.TryGetValue(name, out string[] p) ? new Shader { name = name, properties = p } : null;
    }

    public sealed class Material : Object
    {
        internal readonly Dictionary<string, object> values = new();
        public readonly Shader shader; public int renderQueue; public Texture mainTexture;
        public Material(Shader shader) => this.shader = shader;
        public bool HasProperty(string name) => shader.properties.Contains(name);
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void EnableKeyword(string keyword) => values[keyword] = true;
        public void SetOverrideTag(string tag, string value) => values[tag] = value;
    }

    public class Texture : Object { internal int width, height; }
    public sealed class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
    public sealed class Font : Object { }
    /// <summary>
    /// Any path gives a new object named after it, whereas Unity only has a fixed set of built-in
    /// resources.
    /// </summary>
    public static class Resources { public static T GetBuiltinResource<T>(string path) where T : Object, new() => new() { name = path }; }

    public sealed class Sprite : Object
    {
        public Texture2D texture, associatedAlphaSplitTexture; public Bounds bounds; public Vector2[] vertices, uv; public ushort[] triangles = { 0, 1, 2, 2, 3, 0 };
        // A quad over the rect; the pivot is a fraction of it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit, x = -pivot.x * w, y = -pivot.y * h, tw = texture.width, th = texture.height;
            Vector2[] Quad(float x0, float y0, float x1, float y1) => new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
            return new Sprite { texture = texture, bounds = new Bounds(new Vector3(x + w / 2, y + h / 2, 0), new Vector3(w, h, 0)), vertices = Quad(x, y, x + w, y + h),
                uv = Quad(rect.x / tw, rect.y / th, (rect.x + rect.width) / tw, (rect.y + rect.height) / th) };
        }
    }

    public enum KeyCode { Escape, UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown, F6, F7, F8, F9, F10 }
    public enum EventType { KeyDown, Repaint, Used }
    public sealed class Event { public static Event current { get; internal set; } public EventType type; public KeyCode keyCode; public bool shift; public void Use() => type = EventType.Used; }

    public static class GUI
    {
        // Stand-in only: the texts of the last OnGUI pass, for example/.
        public static readonly List<string> Drawn = new();
        public static void Box(Rect position, string text) => Drawn.Add(text);
        public static void Label(Rect position, string text) => Drawn.Add(text);
    }

    /// <summary>
    /// Unity's CursorLockMode also has Locked and Confined; only None exists here.
    /// </summary>
    public enum CursorLockMode { None }
    public static class Cursor { public static CursorLockMode lockState; public static bool visible = true; }
    public sealed class Canvas : Behaviour { }

    // Stand-in only: the frame loop. Each frame is 1/30 s of its own clock.
    public static class Engine
    {
        private static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new();

        public static void Reset() { foreach (GameObject g in GameObject.all.ToArray()) Object.Destroy(g); routines.Clear(); Time.realtimeSinceStartup = 0; }
        public static void Frame()
        {
            Time.realtimeSinceStartup += 1 / 30f;
            Each(b => { if (b.started) return; b.started = true; if (Call(b, "Start") is IEnumerator routine) Run(b, routine); });
            Each(b => Call(b, "Update"));
            foreach (var (owner, routine) in routines.ToArray())
                if (owner.destroyed || !(routine.Current is WaitForSecondsRealtime wait && wait.until > Time.realtimeSinceStartup) && !routine.MoveNext())
                    routines.Remove((owner, routine));
            Each(b => Call(b, "LateUpdate"));
            Gui(new Event { type = EventType.Repaint });
        }

        // A key press is one OnGUI pass with a KeyDown event.
        public static void Key(KeyCode key, bool shift = false) => Gui(new Event { type = EventType.KeyDown, keyCode = key, shift = shift });
        private static void Gui(Event input) { GUI.Drawn.Clear(); Event.current = input; Each(b => Call(b, "OnGUI")); Event.current = null; }

        private static void Each(Action<MonoBehaviour> act)
        { foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)) if (!b.destroyed && b.isActiveAndEnabled) act(b); }

        internal static void Run(MonoBehaviour owner, IEnumerator routine) { if (routine.MoveNext()) routines.Add((owner, routine)); }
        internal static object Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public class RenderPipelineAsset : Object { }
    public static class GraphicsSettings { public static RenderPipelineAsset currentRenderPipeline; }
}

namespace UnityEngine.UI
{
    public sealed class Image : MonoBehaviour { public Sprite sprite; }
    public sealed class Text : MonoBehaviour { public string text; public Font font; }
    /// <summary>
    /// Nothing here lays out children or raycasts pointer events, whereas Unity's layout groups and
    /// GraphicRaycaster do both.
    /// </summary>
    public sealed class VerticalLayoutGroup : MonoBehaviour { }
    public sealed class HorizontalLayoutGroup : MonoBehaviour { }
    public sealed class GraphicRaycaster : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    /// <summary>
    /// Unity builds PointerEventData from an EventSystem and fills many more fields; this one has a
    /// parameterless constructor and only a button and a drag flag.
    /// </summary>
    public class PointerEventData { public enum InputButton { Left, Right, Middle } public InputButton button; public bool dragging; }
}
