// Stand-in of the engine: the members the scripts call, physics on boxes and a frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) {}
		internal N.Vector3 n => new N.Vector3(x, y, z);
		public static Vector3 zero => default;
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => n.Length();
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a.n, b.n);
		public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.n, b.n);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.n + b.n);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.n - b.n);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.n);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.n * f);
		public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.n / f);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Quaternion {
		internal N.Quaternion q;
		public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { q = q };
		public static Quaternion identity => N.Quaternion.Identity;
		// z, then x, then y, in degrees.
		public static Quaternion Euler(float x, float y, float z) => N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
		public static Quaternion Inverse(Quaternion r) => N.Quaternion.Inverse(r.q);
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a.q, b.q, Math.Clamp(t, 0, 1));
		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			N.Vector3 f = N.Vector3.Normalize(forward.n), r = N.Vector3.Normalize(N.Vector3.Cross(up.n, f)), u = N.Vector3.Cross(f, r);
			return N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1));
		}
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
		public static void Destroy(Object o) => Engine.doomed.Add((GameObject)o);

		// Clones the whole object: behaviours keep their public fields, other components all.
		public static Object Instantiate(Object original) {
			var source = ((Component)original).gameObject;
			var copy = new GameObject(source.name + "(Clone)");
			copy.components[0] = (Component)source.transform.MemberwiseClone();
			foreach (var c in source.components.Skip(1)) {
				var n = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType()) : (Component)c.MemberwiseClone();
				if (c is MonoBehaviour)
					foreach (var f in c.GetType().GetFields()) f.SetValue(n, f.GetValue(c));
				if (n is Renderer r && r.material) r.material = new Material(r.material);
				copy.components.Add(n);
			}
			copy.components.ForEach(c => c.gameObject = copy);
			copy.components.OfType<MonoBehaviour>().ToList().ForEach(Engine.Wake);
			return copy.components[source.components.IndexOf((Component)original)];
		}
	}

	public class GameObject : Object {
		public string name;
		internal readonly List<Component> components = new List<Component>();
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
		public override string ToString() => name;
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public override string ToString() => gameObject.name + " (" + GetType().Name + ")";
	}

	public class MonoBehaviour : Component {
		internal bool started;
	}

	public class Transform : Component {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation = Quaternion.identity;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
	}

	public enum CollisionDetectionMode { ContinuousDynamic }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity, force;
		public bool useGravity = true;
		public CollisionDetectionMode collisionDetectionMode;
		public void AddForce(Vector3 f) { force += f; }
	}

	public struct Bounds {
		public Vector3 center, size;
		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;
	}

	// Every collider here is a box of `size`, scaled and turned with its object.
	public class Collider : Component {
		public bool isTrigger;
		public Vector3 size = new Vector3(1, 1, 1);
		public Bounds bounds {
			get {
				N.Vector3 h = size.n * transform.localScale.n / 2, e = default;
				for (int k = 0; k < 3; k++) e += N.Vector3.Abs(N.Vector3.Transform(new N.Vector3(k == 0 ? h.X : 0, k == 1 ? h.Y : 0, k == 2 ? h.Z : 0), transform.rotation.q));
				return new Bounds { center = transform.position, size = e * 2 };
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

	public class Material : Object {
		readonly Dictionary<string, Vector3> properties = new Dictionary<string, Vector3>();
		public Material() {}
		public Material(Material source) { properties = new Dictionary<string, Vector3>(source.properties); }
		public bool HasProperty(string name) => properties.ContainsKey(name);
		public void SetVector(string name, Vector3 value) { properties[name] = value; }
		public Vector3 GetVector(string name) => properties.GetValueOrDefault(name);
	}

	public class Renderer : Component {
		public Material material;
	}

	public class AudioSource : Component {
		public bool isPlaying;
		public void Play() { isPlaying = true; }
	}

	public static class Resources {
		// A material's colour properties, from Resources/<path>.mat beside the program.
		public static Object Load(string path) {
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".mat");
			if (!File.Exists(file)) return null;
			var m = new Material();
			foreach (Match p in Regex.Matches(File.ReadAllText(file), @"- (\w+): \{r: (\S+), g: (\S+), b: (\S+),")) {
				float[] c = Enumerable.Range(2, 3).Select(i => float.Parse(p.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
				m.SetVector(p.Groups[1].Value, new Vector3(c[0], c[1], c[2]));
			}
			return m;
		}
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		internal static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>(), contacts = new HashSet<(Collider, Collider)>();

		public static void IgnoreCollision(Collider a, Collider b) { ignored.Add((a, b)); ignored.Add((b, a)); }

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) {
			Vector3 d = direction.normalized;
			return Engine.All<Collider>().Where(c => {
				Bounds b = c.bounds;
				float near = 0, far = maxDistance;
				for (int k = 0; k < 3; k++) {
					float t1 = (b.min[k] - origin[k]) / d[k], t2 = (b.max[k] - origin[k]) / d[k];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				return near <= far;
			}).Select(c => new RaycastHit { collider = c }).ToArray();
		}

		// Moves the bodies, then tells the boxes that meet; a body that hits a solid box stops.
		internal static void Step(float dt) {
			foreach (var r in Engine.All<Rigidbody>()) {
				r.velocity += (r.force + (r.useGravity ? gravity : Vector3.zero)) * dt;
				r.force = Vector3.zero;
				r.transform.position += r.velocity * dt;
			}
			var all = Engine.All<Collider>();
			var now = new HashSet<(Collider, Collider)>();
			foreach (var a in all)
				foreach (var b in all.Skip(all.IndexOf(a) + 1))
					if ((a.rigidbody || b.rigidbody) && !ignored.Contains((a, b)) && Enumerable.Range(0, 3).All(k => a.bounds.min[k] <= b.bounds.max[k] && b.bounds.min[k] <= a.bounds.max[k])) now.Add((a, b));
			foreach (var p in now) Contact(p.Item1, p.Item2, contacts.Contains(p) ? "Stay" : "Enter");
			foreach (var p in contacts.Where(p => !now.Contains(p) && p.Item1 && p.Item2)) Contact(p.Item1, p.Item2, "Exit");
			contacts = now;
		}

		static void Contact(Collider a, Collider b, string phase) {
			bool trigger = a.isTrigger || b.isTrigger;
			if (!trigger && phase == "Enter")
				foreach (var r in new[] { a.rigidbody, b.rigidbody }.Where(r => r)) r.velocity = r.angularVelocity = Vector3.zero;
			Engine.Send(a.gameObject, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? b : new Collision { collider = b });
			Engine.Send(b.gameObject, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? a : new Collision { collider = a });
		}
	}

	// The stand-in's own frame loop, not an engine class: the scripts' messages in the engine's order.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>(), doomed = new List<GameObject>();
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

		static void Call(Component c, string message, params object[] args) {
			if (c) c.GetType().GetMethod(message)?.Invoke(c, args);
		}

		internal static void Send(GameObject o, string message, params object[] args) => o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, message, args));

		public static void Run(int frames) {
			for (int f = 0; f < frames; f++) {
				Time.time += 0.02f;
				foreach (var b in All<MonoBehaviour>().Where(b => !b.started)) {
					b.started = true;
					Call(b, "Start");
				}
				All<MonoBehaviour>().ForEach(b => Call(b, "FixedUpdate"));
				Physics.Step(0.02f);
				All<MonoBehaviour>().ForEach(b => Call(b, "Update"));
				All<Renderer>().ForEach(r => Send(r.gameObject, "OnWillRenderObject"));
				All<AudioSource>().Where(a => a.isPlaying).ToList().ForEach(a => Send(a.gameObject, "OnAudioFilterRead", new float[1024], 1));
				doomed.ForEach(o => o.components.ForEach(c => c.dead = o.dead = true));
				doomed.Clear();
				objects.RemoveAll(o => !o);
			}
		}
	}
}

namespace UnityEditor {
	public class CustomEditor : Attribute {
		public Type inspectedType;
		public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
	}

	// Draws the inspector as lines of text.
	public class Editor : UnityEngine.Object {
		public UnityEngine.Object target;
		public virtual void OnInspectorGUI() => DrawDefaultInspector();
		public bool DrawDefaultInspector() {
			foreach (var f in target.GetType().GetFields()) Console.WriteLine(f.Name + ": " + f.GetValue(target));
			return false;
		}
		// The editor registered for the target's class, else the default one.
		public static Editor CreateEditor(UnityEngine.Object target) {
			var editor = (Editor)Activator.CreateInstance(target.GetType().Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<CustomEditor>()?.inspectedType == target.GetType()) ?? typeof(Editor));
			editor.target = target;
			return editor;
		}
	}
}
