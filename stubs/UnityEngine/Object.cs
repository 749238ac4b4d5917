// Stand-in for the Unity engine (UnityEngine): Object, the base of engine objects: identity, Unity's null for destroyed objects, Destroy, Instantiate (deep copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		static int _nextId;
		int _id = ++_nextId;
		string _name = "";
		internal bool _destroyed;
		public HideFlags hideFlags;

		// A component's name is its GameObject's name, as in Unity.
		public string name {
			get { return this is Component c && (object)c._gameObject != null ? c._gameObject.name : _name; }
			set { if (this is Component c && (object)c._gameObject != null) c._gameObject.name = value; else _name = value; }
		}
		public int GetInstanceID() { return _id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj, float t = 0f) { Host.DestroyLater(obj, t); }
		public static void DestroyObject(Object obj, float t = 0f) { Host.DestroyLater(obj, t); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, where Unity refuses to destroy an asset unless it
		/// is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { Host.DestroyNow(obj, true); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject._keep = true;
		}

		// Objects of the type on active scene objects (components: enabled or not).
		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in Host.SceneObjects) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go._components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object Instantiate(Object original) { return Copy(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Copy(original, position, rotation); }

		// Instantiate: copies the GameObject tree with every component and its fields; references into the tree point at the copies.
		static Object Copy(Object original, Vector3? position, Quaternion? rotation) {
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) {
				// A shallow field copy that keeps the name, where Unity's Instantiate copies
				// serialized fields and adds "(Clone)" to the name.
				Object o = (Object)original.MemberwiseClone();
				o._id = ++_nextId;
				return o;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			Host.Hold();
			try {
				root = CopyObjects(src, null, map);
				root.name = src.name + "(Clone)";
				root.transform.position = position ?? src.transform.position;
				root.transform.rotation = rotation ?? src.transform.rotation;
				foreach (var pair in map.ToList())
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
			}
			finally { Host.Release(); }
			return (Object)map[original];
		}

		static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map) {
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
			go._activeSelf = src._activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src._components.ToList()) {
				if (c is Transform) continue;
				Component copy = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
				map[c] = copy;
			}
			foreach (Transform child in src.transform._children.ToList()) CopyObjects(child.gameObject, go.transform, map);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> _deep = new Dictionary<Type, bool>();

		// Instance fields of the type and its bases, below the engine's own base classes.
		static FieldInfo[] FieldsOf(Type type) {
			if (_fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			return _fields[type] = list.ToArray();
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map) {
			foreach (FieldInfo f in FieldsOf(type)) f.SetValue(to, Remap(f.GetValue(from), map));
		}

		// Value types holding references and [Serializable] classes outside the framework are copied field by field, like Unity's serializer does.
		static bool IsDeep(Type t) {
			if (_deep.TryGetValue(t, out bool deep)) return deep;
			_deep[t] = false;
			if (t.IsPrimitive || t.IsEnum || t.IsAbstract || t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) deep = false;
			else if (t.IsValueType) deep = FieldsOf(t).Any(f => !f.FieldType.IsValueType || IsDeep(f.FieldType));
			else deep = t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
			return _deep[t] = deep;
		}

		static object Remap(object v, Dictionary<object, object> map) {
			if (v == null || v is string || v is Object && !map.ContainsKey(v)) return v;
			if (map.TryGetValue(v, out object copy)) return copy;
			Type t = v.GetType();
			if (v is Array a && a.Rank == 1) {
				Array na = (Array)a.Clone();
				map[v] = na;
				for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object e in (IList)v) list.Add(Remap(e, map));
				return list;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {   // a copy's own (e.g. the Animator's parameters)
				// Unity does not serialize dictionaries, so in Unity a copy would hold only what
				// its own initializer makes.
				var dict = (IDictionary)Activator.CreateInstance(t);
				map[v] = dict;
				foreach (DictionaryEntry e in (IDictionary)v) dict[Remap(e.Key, map)] = Remap(e.Value, map);
				return dict;
			}
			// Delegates are copied and retargeted to the copies here, where Unity does not
			// serialize them and a copy keeps only what its constructor sets.
			if (v is Delegate d) {
				Delegate result = null;
				foreach (Delegate part in d.GetInvocationList())
					result = Delegate.Combine(result, part.Target != null && map.TryGetValue(part.Target, out object target)
						? Delegate.CreateDelegate(t, target, part.Method) : part);
				return result;
			}
			if (!IsDeep(t)) return v;
			object n = RuntimeHelpers.GetUninitializedObject(t);
			if (!t.IsValueType) map[v] = n;
			CopyFields(v, n, t, map);
			return n;
		}
	}
}
