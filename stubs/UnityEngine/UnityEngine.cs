// Stand-in of the engine: the members the scripts call, physics on boxes and a frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		internal N.Vector3 n => new N.Vector3(x, y, z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector3 zero => default;
		public float magnitude => n.Length();
		/// <summary>
		/// A zero vector gives NaN components here, while Unity returns the zero vector for very
		/// short vectors.
		/// </summary>
		public Vector3 normalized => this / magnitude;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.n, b.n);
		public static Vector3 operator +(Vector3 a, Vector3 b) => a.n + b.n;
		public static Vector3 operator -(Vector3 a, Vector3 b) => a.n - b.n;
		public static Vector3 operator -(Vector3 a) => -a.n;
		public static Vector3 operator *(Vector3 a, float f) => a.n * f;
		public static Vector3 operator /(Vector3 a, float f) => a.n / f;
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion {
		internal N.Quaternion q;
		public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { q = q };
		public static Quaternion Euler(float x, float y, float z) => N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
		public static Quaternion Inverse(Quaternion r) => N.Quaternion.Inverse(r.q);
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a.q, b.q, t);
		public static Quaternion LookRotation(Vector3 forward, Vector3 up) => N.Quaternion.CreateFromRotationMatrix(N.Matrix4x4.CreateWorld(default, -forward.n, up.n));
		public static Quaternion operator *(Quaternion a, Quaternion b) => a.q * b.q;
		public static Vector3 operator *(Quaternion a, Vector3 v) => N.Vector3.Transform(v.n, a.q);
	}

	public static class Mathf {
		public const float PI = MathF.PI, Deg2Rad = PI / 180;
		public static float Sin(float f) => MathF.Sin(f);
		public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
	}

	public static class Time {
		public static float time;
	}

	public class Object {
		internal bool dead;
		public static implicit operator bool(Object o) => o != null && !o.dead;
		/// <summary>
		/// Destroy casts to GameObject, so a component passed here throws, while Unity removes just
		/// that component.
		/// </summary>
		public static void Destroy(Object o) => Engine.doomed.Add((GameObject)o);

		// Behaviours of the clone get their public fields, other components all.
		public static Object Instantiate(Object original) {
			var source = ((Component)original).gameObject;
			var copy = new GameObject(source.name + "(Clone)");
			copy.components.Clear();
			foreach (var c in source.components) {
				var n = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType()) : (Component)c.MemberwiseClone();
				if (c is MonoBehaviour)
					foreach (var f in c.GetType().GetFields()) f.SetValue(n, f.GetValue(c));
				if (n is Renderer r && r.material) r.material = new Material(r.material);
				n.gameObject = copy;
				copy.components.Add(n);
			}
			copy.components.OfType<MonoBehaviour>().ToList().ForEach(Engine.Wake);
			return copy.components[source.components.IndexOf((Component)original)];
		}
	}

	public class GameObject : Object {
		public string name;
		internal List<Component> components = new();
		public Transform transform => (Transform)components[0];
		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(string className) => AddComponent(Type.GetType("UnityEngine." + className));
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) Engine.Wake(b);
			return c;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public override string ToString() => $"{gameObject.name} ({GetType().Name})";
	}

	public class MonoBehaviour : Component {
		internal bool started;
	}

	public class Transform : Component {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = N.Quaternion.Identity;
		public Vector3 forward => rotation * new Vector3(0, 0, 1);
		public Vector3 up => rotation * new Vector3(0, 1, 0);
	}

	public enum CollisionDetectionMode { ContinuousDynamic }

	public class Rigidbody : Component {
		/// <summary>
		/// angularVelocity never turns the transform here and collisionDetectionMode is never read,
		/// unlike Unity's physics, which uses both.
		/// </summary>
		public Vector3 velocity, angularVelocity;
		internal Vector3 force;
		public bool useGravity = true;
		public CollisionDetectionMode collisionDetectionMode;
		public void AddForce(Vector3 f) { force += f; }
	}

	public struct Bounds {
		public Vector3 center, size;
		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
		public bool Intersects(Bounds b) {
			N.Vector3 gap = N.Vector3.Max(min.n - b.max.n, b.min.n - max.n);
			return Math.Max(gap.X, Math.Max(gap.Y, gap.Z)) <= 0;
		}
	}

	// Boxes, scaled and turned with their objects
	public class Collider : Component {
		public bool isTrigger;
		public Vector3 size = new Vector3(1, 1, 1);
		public Bounds bounds {
			get {
				N.Vector3 h = size.n * transform.localScale.n, e = default;
				foreach (var axis in new[] { N.Vector3.UnitX, N.Vector3.UnitY, N.Vector3.UnitZ })
					e += N.Vector3.Abs(N.Vector3.Transform(h * axis, transform.rotation.q));
				return new Bounds { center = transform.position, size = e };
			}
		}
	}
	public class BoxCollider : Collider {}

	public class Collision {
		public Collider collider;
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public class Material(Material source = null) : Object {
		Dictionary<string, Vector3> properties = new(source?.properties ?? new());
		public bool HasProperty(string name) => properties.ContainsKey(name);
		public void SetVector(string name, Vector3 value) { properties[name] = value; }
		public Vector3 GetVector(string name) => properties.GetValueOrDefault(name);
	}

	public class Renderer : Component {
		/// <summary>
		/// A plain field, so renderers given one Material share it; Unity's renderer.material
		/// getter gives each renderer its own copy.
		/// </summary>
		public Material material;
	}

	public class AudioSource : Component {
		public bool isPlaying;
		public void Play() { isPlaying = true; }
	}

	public static class Resources {
		// From Resources/<path>.mat beside the program
		public static Object Load(string path) {
			var m = new Material();
			// A missing file throws here where Unity's Resources.Load returns null; only
			// colour-shaped entries are read, and their alpha is dropped.
			foreach (Match p in Regex.Matches(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".mat")), @"- (\w+): \{r: (\S+), g: (\S+), b: (\S+),")) {
				float F(int i) => float.Parse(p.Groups[i].Value);
				m.SetVector(p.Groups[1].Value, new Vector3(F(2), F(3), F(4)));
			}
			return m;
		}
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static HashSet<(Collider, Collider)> ignored = new(), contacts = new();

		public static void IgnoreCollision(Collider a, Collider b) => ignored.UnionWith(new[] { (a, b), (b, a) });

		/// <summary>
		/// Rays are tested against the axis-aligned bounds, and a collider holding the origin
		/// counts as hit; Unity uses the collider's own shape and skips colliders the ray starts
		/// inside.
		/// </summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => Engine.All<Collider>().Where(c => {
			Bounds b = c.bounds;
			N.Vector3 d = direction.normalized.n, lo = (b.min.n - origin.n) / d, hi = (b.max.n - origin.n) / d, near = N.Vector3.Min(lo, hi), far = N.Vector3.Max(lo, hi);
			return Math.Max(0, Math.Max(near.X, Math.Max(near.Y, near.Z))) <= Math.Min(maxDistance, Math.Min(far.X, Math.Min(far.Y, far.Z)));
		}).Select(c => new RaycastHit { collider = c }).ToArray();

		// A body that hits a solid box stops.
		internal static void Step(float dt) {
			foreach (var r in Engine.All<Rigidbody>()) {
				r.velocity += (r.force + (r.useGravity ? gravity : Vector3.zero)) * dt;
				r.force = Vector3.zero;
				r.transform.position += r.velocity * dt;
			}
			var all = Engine.All<Collider>();
			var bounds = all.ToDictionary(c => c, c => c.bounds);
			var now = new HashSet<(Collider, Collider)>();
			foreach (var a in all)
				foreach (var b in all.Skip(all.IndexOf(a) + 1))
					if ((a.rigidbody || b.rigidbody) && !ignored.Contains((a, b)) && bounds[a].Intersects(bounds[b]))
						now.Add((a, b));
			foreach (var p in now) Contact(p, contacts.Contains(p) ? "Stay" : "Enter");
			foreach (var p in contacts.Where(p => !now.Contains(p) && p.Item1 && p.Item2)) Contact(p, "Exit");
			contacts = now;
		}

		static void Contact((Collider, Collider) p, string phase) {
			bool trigger = p.Item1.isTrigger || p.Item2.isTrigger;
			if (!trigger && phase == "Enter")
				foreach (var r in new[] { p.Item1.rigidbody, p.Item2.rigidbody }.Where(r => r)) r.velocity = r.angularVelocity = Vector3.zero;
			foreach (var (a, b) in new[] { p, (p.Item2, p.Item1) })
				Engine.Send(a.gameObject, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? b : new Collision { collider = b });
		}
	}

	// The stand-in's own frame loop, not an engine class.
	public static class Engine {
		internal static List<GameObject> objects = new(), doomed = new();
		internal static List<T> All<T>() => objects.Where(o => o).SelectMany(o => o.components).OfType<T>().ToList();

		public static void Clear() {
			objects.Clear();
			Physics.ignored.Clear();
			Physics.contacts.Clear();
			Time.time = 0;
		}

		internal static void Wake(MonoBehaviour b) {
			Call(b, "Awake");
			Call(b, "OnEnable");
		}

		static void Call(MonoBehaviour b, string message, params object[] args) {
			// GetMethod sees only public methods and Invoke needs the exact argument count, so a
			// private message method is never called and one declared without its parameter
			// throws, where Unity calls both.
			if (b) b.GetType().GetMethod(message)?.Invoke(b, args);
		}

		internal static void Send(GameObject o, string message, params object[] args) => o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, message, args));

		public static void Run(int frames) {
			for (int f = 0; f < frames; f++) {
				Time.time += 0.02f;
				foreach (var b in All<MonoBehaviour>().Where(b => !b.started)) {
					b.started = true;
					Call(b, "Start");
				}
				// FixedUpdate runs once per frame here; Unity may run it several times or not at
				// all in a frame.
				All<MonoBehaviour>().ForEach(b => Call(b, "FixedUpdate"));
				Physics.Step(0.02f);
				All<MonoBehaviour>().ForEach(b => Call(b, "Update"));
				All<Renderer>().ForEach(r => Send(r.gameObject, "OnWillRenderObject"));
				All<AudioSource>().Where(a => a.isPlaying).ToList().ForEach(a => Send(a.gameObject, "OnAudioFilterRead", new float[1024], 1));
				doomed.ForEach(o => o.components.ForEach(c => c.dead = o.dead = true));
				doomed.Clear();
			}
		}
	}
}

namespace UnityEditor {
	public class CustomEditor(Type inspectedType) : Attribute {
		public Type inspectedType = inspectedType;
	}

	public class Editor : UnityEngine.Object {
		public UnityEngine.Object target;
		/// <summary>
		/// Empty here; Unity's base OnInspectorGUI draws the default inspector.
		/// </summary>
		public virtual void OnInspectorGUI() {}
		// As lines of text
		public void DrawDefaultInspector() {
			foreach (var f in target.GetType().GetFields()) Console.WriteLine(f.Name + ": " + f.GetValue(target));
		}
		// The editor registered for the target's class
		public static Editor CreateEditor(UnityEngine.Object target) {
			var editor = (Editor)Activator.CreateInstance(target.GetType().Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<CustomEditor>()?.inspectedType == target.GetType()) ?? typeof(Editor));
			editor.target = target;
			return editor;
		}
	}
}
