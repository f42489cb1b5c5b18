// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): the maths as Unity defines
// it, objects and transforms, components, a physics ray against box colliders, time, input and the
// screen. Nothing is rendered and no sound is heard: a played sound prints "(sound NAME)", and GUI
// labels are kept for the host to print. The host (the example) steps time and sets input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float magnitude => MathF.Sqrt(x * x + y * y);
		public static float Distance(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y).magnitude;
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new(0, 0, 0);
		public static Vector3 one => new(1, 1, 1);
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 down => new(0, -1, 0);
		public static Vector3 forward => new(0, 0, 1);
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => MathF.Sqrt(sqrMagnitude);
		public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Normalize() => this = normalized;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new(0, 0, 0, 1);

		static Quaternion Axis(float deg, float ax, float ay, float az)
		{
			float h = deg * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
			return new(ax * s, ay * s, az * s, MathF.Cos(h));
		}

		// Unity turns about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
		public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = Cross(u, v) * 2f;
			return v + t * q.w + Cross(u, t);
		}

		static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	public static class Mathf
	{
		public const float PI = MathF.PI;
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Rad2Deg = 180f / MathF.PI;
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float MoveTowards(float cur, float target, float maxDelta) =>
			MathF.Abs(target - cur) <= maxDelta ? target : cur + MathF.Sign(target - cur) * maxDelta;
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		public static int RoundToInt(float f) => (int)MathF.Round(f, MidpointRounding.ToEven);
		public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Exp(float p) => MathF.Exp(p);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Abs(float f) => MathF.Abs(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new(1, 1, 1);

		// Linear to sRGB, channel by channel, as Unity's Mathf.LinearToGammaSpace.
		public Color gamma => new(G(r), G(g), G(b), a);
		static float G(float c) => c <= 0.0031308f ? c * 12.92f : 1.055f * MathF.Pow(c, 1f / 2.4f) - 0.055f;
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		public Vector3 min, max;
		public Vector3 center => (min + max) * 0.5f;
		public Vector3 size => max - min;
	}

	public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }

	public enum HideFlags { None, DontUnloadUnusedAsset = 32 }

	public enum KeyCode
	{
		/// <summary>
		/// The members keep Unity's names but not its numbers (Unity gives A the value 97 and
		/// Mouse0 323), so a KeyCode stored or cast as an int will not match the engine's; Mouse0
		/// and Mouse1 stay adjacent, as in Unity.
		/// </summary>
		None, Escape, LeftControl, RightControl, Mouse0, Mouse1,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	}

	public class Object
	{
		static int _nextId;
		static readonly List<Object> Live = new();
		static readonly List<(Object obj, float at)> Doomed = new();
		int _id;
		internal bool Destroyed;
		internal bool Kept;

		public Object() => Register();

		internal void Register() { _id = ++_nextId; Live.Add(this); }

		public virtual string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => _id;

		// A destroyed object equals null, as in Unity.
		static bool Alive(Object o) => (object)o != null && !o.Destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
		public override int GetHashCode() => _id;

		/// <summary>
		/// The object is destroyed at once here, so it equals null on the very next line; Unity
		/// waits until after the current Update loop before it destroys the object.
		/// </summary>
		public static void Destroy(Object obj) => obj?.Kill();
		public static void Destroy(Object obj, float t) { if (obj != null) Doomed.Add((obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object obj) => obj.Kept = true;

		internal virtual void Kill()
		{
			Destroyed = true;
			Live.Remove(this);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)original.Copy(null);

		// Copies keep their local placement under the parent.
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)original.Copy(parent);

		/// <summary>
		/// Only GameObjects can be instantiated in this stub, and anything else throws; Unity can
		/// also copy a lone component (along with its GameObject) and assets.
		/// </summary>
		internal virtual Object Copy(Transform parent) => throw new NotSupportedException("Only GameObjects are copied here.");

		/// <summary>Live objects of a type; components only on active objects, as Unity.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

		/// <summary>Host: runs the delayed destroys that are due.</summary>
		internal static void DestroyDue()
		{
			foreach (var d in Doomed.Where(d => d.at <= Time.time).ToList()) { Doomed.Remove(d); Destroy(d.obj); }
		}

		/// <summary>Host: leaving the scene destroys every root object not kept with DontDestroyOnLoad.</summary>
		public static void UnloadScene()
		{
			foreach (var go in Live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.Kept).ToList()) go.Kill();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> Components = new();
		bool _active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
		}

		public Transform transform { get; }
		public bool activeSelf => _active;
		public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => _active = value;

		void Attach(Component c) { c.gameObject = this; Components.Add(c); }

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T();
			Attach(c);
			return c;
		}

		public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			var found = new List<T>();
			void Walk(GameObject g)
			{
				if (!includeInactive && !g.activeInHierarchy) return;
				found.AddRange(g.Components.OfType<T>());
				foreach (var child in g.transform.Children) Walk(child.gameObject);
			}
			Walk(this);
			return found.ToArray();
		}

		internal override void Kill()
		{
			if (Destroyed) return;
			foreach (var child in transform.Children.ToList()) child.gameObject.Kill();
			foreach (var c in Components.ToList()) c.Kill();
			transform.SetParent(null);
			base.Kill();
		}

		internal override Object Copy(Transform parent)
		{
			var go = Clone(this, name + "(Clone)");
			if (parent == null) { go.transform.localPosition = transform.position; go.transform.localRotation = transform.rotation; }
			else go.transform.SetParent(parent, false);
			return go;
		}

		static GameObject Clone(GameObject src, string name)
		{
			var go = new GameObject(name) { _active = src._active, hideFlags = src.hideFlags };
			var t = go.transform;
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			foreach (var c in src.Components)
				if (!(c is Transform)) go.Attach(c.Clone());
			foreach (var child in src.transform.Children)
				Clone(child.gameObject, child.name).transform.SetParent(t, false);
			return go;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		internal virtual Component Clone()
		{
			var c = (Component)MemberwiseClone();
			c.Register();
			return c;
		}

		internal override void Kill()
		{
			gameObject?.Components.Remove(this);
			base.Kill();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Transform : Component
	{
		internal readonly List<Transform> Children = new();
		Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent => _parent;
		public int childCount => Children.Count;
		public Transform GetChild(int i) => Children[i];
		/// <summary>
		/// Only direct children are matched, by exact name, whereas Unity's Transform.Find also
		/// follows a path such as "a/b" down the hierarchy.
		/// </summary>
		public Transform Find(string n) => Children.FirstOrDefault(c => c.name == n);

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return _parent == null ? local : _parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			_parent?.Children.Remove(this);
			_parent = p;
			p?.Children.Add(this);
			// With worldPositionStays, only position and rotation are restored and the local scale
			// is left as it was; Unity also changes the scale so that the world size stays the
			// same.
			if (worldPositionStays) { position = pos; rotation = rot; }
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// This never returns null and hands back a new shader for any name; Unity returns null
		/// when no shader of that name exists.
		/// </summary>
		public static Shader Find(string name) => new() { name = name };
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> _colors = new();
		public Material(Shader shader) => Shader = shader;
		public Shader Shader { get; }
		public Color color { get => _colors.TryGetValue("_Color", out var c) ? c : Color.white; set => _colors["_Color"] = value; }
		/// <summary>
		/// The answer comes from the shader's name alone: _Color always counts, and on a shader
		/// whose name starts with "Universal Render Pipeline" every property counts. Unity checks
		/// the properties the shader actually declares.
		/// </summary>
		public bool HasProperty(string property) => property == "_Color" || Shader.name.StartsWith("Universal Render Pipeline");
		public void SetColor(string property, Color c) => _colors[property] = c;
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public Material[] sharedMaterials { get; set; } = new Material[0];
		public Material sharedMaterial
		{
			get => sharedMaterials.FirstOrDefault();
			set => sharedMaterials = new[] { value };
		}

		/// <summary>The world box of a unit cube under this transform.</summary>
		public Bounds bounds
		{
			get
			{
				var pts = new List<Vector3>();
				for (int i = 0; i < 8; i++)
					pts.Add(transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
				return new Bounds
				{
					min = new Vector3(pts.Min(p => p.x), pts.Min(p => p.y), pts.Min(p => p.z)),
					max = new Vector3(pts.Max(p => p.x), pts.Max(p => p.y), pts.Max(p => p.z)),
				};
			}
		}

		internal override Component Clone()
		{
			var r = (Renderer)base.Clone();
			r.sharedMaterials = (Material[])sharedMaterials.Clone();
			return r;
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] _points = new Vector3[0];
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public bool useWorldSpace { get; set; }
		public int positionCount { get => _points.Length; set => Array.Resize(ref _points, value); }
		public void SetPosition(int i, Vector3 p) => _points[i] = p;
		public Vector3 GetPosition(int i) => _points[i];
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// The first enabled camera on an active object is returned, whatever its tag; Unity only
		/// returns an enabled camera tagged "MainCamera".
		/// </summary>
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
	}

	public class Collider : Component { }

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
		{
			var hits = RaycastAll(origin, direction, maxDistance);
			hit = hits.FirstOrDefault();
			return hits.Length > 0;
		}

		/// <summary>Every box collider of an active object the ray meets, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
		{
			var d = direction.normalized;
			var hits = new List<RaycastHit>();
			foreach (var box in Object.FindObjectsOfType<BoxCollider>())
			{
				// The ray is taken into the box's own space, where the box is axis-aligned.
				var t = box.transform;
				var o = t.InverseTransformPoint(origin);
				var v = t.InverseTransformPoint(origin + d) - o;
				// Because near starts at 0, a box that already contains the origin is hit at
				// distance 0, with the origin as the point. Unity's raycasts don't detect
				// colliders that contain the ray's origin. The box also has no center offset here,
				// so it always sits on its transform.
				float near = 0f, far = maxDistance;
				bool miss = false;
				for (int a = 0; a < 3 && !miss; a++)
				{
					float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, va = a == 0 ? v.x : a == 1 ? v.y : v.z;
					float half = (a == 0 ? box.size.x : a == 1 ? box.size.y : box.size.z) * 0.5f;
					if (MathF.Abs(va) < 1e-8f) { miss = oa < -half || oa > half; continue; }
					float t1 = (-half - oa) / va, t2 = (half - oa) / va;
					near = MathF.Max(near, MathF.Min(t1, t2));
					far = MathF.Min(far, MathF.Max(t1, t2));
					miss = near > far;
				}
				if (!miss) hits.Add(new RaycastHit { point = origin + d * near, distance = near, collider = box });
			}
			// The hits are sorted by distance here, whereas Unity's RaycastAll returns its hits in
			// no guaranteed order.
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}

	public static class Time
	{
		public static int frameCount { get; private set; }
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime => time;

		/// <summary>Host: one frame passes.</summary>
		public static void Step(float dt)
		{
			frameCount++;
			deltaTime = dt;
			time += dt;
			Object.DestroyDue();
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The screen size is fixed in this stub, while Unity reports the actual window or display
		/// size.
		/// </summary>
		public static int width => 1920;
		public static int height => 1080;
	}

	public static class Random
	{
		static System.Random _rng = new();
		public static void InitState(int seed) => _rng = new System.Random(seed);
		// Both ends included, as Unity's.
		public static float value => (float)(_rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));
		public static float Range(float min, float max) => min + (max - min) * value;
	}

	public static class Input
	{
		static HashSet<KeyCode> _down = new(), _held = new();

		/// <summary>Host: the keys (and mouse buttons) pressed this frame, and those held down.</summary>
		public static void Set(IEnumerable<KeyCode> down, IEnumerable<KeyCode> held)
		{
			_down = new HashSet<KeyCode>(down);
			_held = new HashSet<KeyCode>(held.Concat(down));
		}

		public static bool GetKeyDown(KeyCode k) => _down.Contains(k);
		public static bool GetKey(KeyCode k) => _held.Contains(k);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
	}

	public static class GUI
	{
		/// <summary>Host: the labels drawn since the host last cleared them.</summary>
		public static readonly List<string> Drawn = new();
		public static void Label(Rect position, string text) => Drawn.Add(text);
	}

	public class AudioClip : Object
	{
		float[] _samples = new float[0];
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new() { name = name, _samples = new float[lengthSamples * channels], length = lengthSamples / (float)frequency };

		public bool SetData(Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float> data, int offsetSamples)
		{
			float[] src = data;
			Array.Copy(src, 0, _samples, offsetSamples, Math.Min(src.Length, _samples.Length - offsetSamples));
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		float _until;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public bool isPlaying => clip != null && (loop ? _until > 0 : Time.time < _until);

		public void PlayOneShot(AudioClip c) => Console.WriteLine($"(sound {c.name})");

		public void Play()
		{
			if (clip == null) return;
			_until = loop ? float.MaxValue : Time.time + clip.length / pitch;
			Console.WriteLine($"(sound {clip.name})");
		}

		public void Stop() => _until = 0;
	}
}
