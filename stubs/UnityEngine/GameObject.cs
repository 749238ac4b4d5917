// Stand-in for the Unity engine (UnityEngine): GameObject, a named holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true, _asset, _keep;
		readonly Transform _transform;
		/// <summary>
		/// Any string is accepted here, where Unity throws when a tag is not defined in the tag
		/// manager.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// No range check here, where Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer;

		public GameObject(string name) {
			this.name = name;
			_transform = new Transform { _gameObject = this };
			_components.Add(_transform);
			Host.Register(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy {
			get { return _activeSelf && !_asset && !_destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value) {
			if (_activeSelf == value) return;
			_activeSelf = value;
			Host.SyncTree(this);
		}

		internal Component Attach(Component c) {
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour mb) Host.NewBehaviour(mb);
			Host.Sync(this);
			return c;
		}
		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			return Attach((Component)Activator.CreateInstance(type, true));
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return _components.FirstOrDefault(type.IsInstanceOfType); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component {
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}
		// Depth first, this object included; only active objects unless includeInactive.
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			var found = new List<Component>();
			Collect(_transform, type, includeInactive, found);
			return found.ToArray();
		}
		static void Collect(Transform t, Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			found.AddRange(t.gameObject._components.Where(type.IsInstanceOfType));
			foreach (Transform child in t._children) Collect(child, type, includeInactive, found);
		}
		public T GetComponentInParent<T>() where T : Component {
			for (Transform t = _transform; t != null; t = t._parent)
				if (t.gameObject.activeInHierarchy && t.GetComponent<T>() is T c) return c;
			return null;
		}

		// Unity 4 shortcut properties.
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		// Active scene objects by name, or by path "a/b" (a leading "/" means a root).
		public static GameObject Find(string name) {
			string[] parts = name.Split('/');
			bool rooted = name.StartsWith("/");
			foreach (GameObject go in Host.SceneObjects) {
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go._transform;
				int i = parts.Length - 2;
				for (; i >= (rooted ? 1 : 0) && t._parent != null && t._parent.name == parts[i]; i--) t = t._parent;
				if (i < (rooted ? 1 : 0) && (!rooted || t._parent == null)) return go;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			// A tag that is not defined gives an empty array here, where Unity throws.
			return Host.SceneObjects.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}
	}
}
