// Stand-in for the Unity engine (UnityEngine): rendering, audio, animation, particles and navigation components and assets; they hold their values and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public Color backgroundColor;
		public float farClipPlane = 1000f, fieldOfView = 60f;
		public RenderTexture targetTexture;
		// The first enabled camera tagged "MainCamera" on an active object.
		public static Camera main {
			get { return Host.Live.Where(go => go.tag == "MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c._live); }
		}
		public void Render() { }
	}

	public class Flare : Object { }
	public class Light : Behaviour {
		public float intensity = 1f, range = 10f;
		public Flare flare;
	}

	public class AudioClip : Object { }
	public class AudioListener : Behaviour {
		public static bool pause;
	}
	public class AudioSource : Behaviour {
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		/// <summary>
		/// The delay is ignored and playing starts at once, unlike Unity, which waits that many
		/// seconds.
		/// </summary>
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		public void Stop() { isPlaying = false; }
	}

	public enum HumanBodyBones { Hips, LeftFoot, RightFoot, Head }
	public enum AvatarIKGoal { LeftHand, RightHand }
	public struct AnimatorStateInfo {
		internal string _name;
		public bool IsName(string name) { return _name != null && _name == name; }
	}
	public struct AnimatorTransitionInfo {
		public bool IsName(string name) { return false; }
	}
	// Holds the parameters set; a state has a name only once CrossFade named it. Plain root motion: each frame, while enabled, the
	// step is the "Speed" parameter (m/s) along the object's forward, slower the more "Direction" (degrees) turns, none from 90°
	// (turning on the spot), handed to OnAnimatorMove; then OnAnimatorIK, and the look-at set there turns the "Head" bone
	// towards its position by its weight.
	public class Animator : Behaviour {
		readonly Dictionary<string, object> _params = new Dictionary<string, object>();
		string _state;
		Vector3 _delta, _lookAt;
		float _lookWeight;
		public float speed = 1f;
		public Vector3 deltaPosition { get { return _delta; } }
		public Quaternion rootRotation { get { return transform.rotation; } }

		internal override void EngineUpdate() {
			_delta = transform.forward * (GetFloat("Speed") * Math.Max(0f, (float)Math.Cos(GetFloat("Direction") * Mathf.Deg2Rad)) * speed * Time.deltaTime);
			Host.SendMessage(gameObject, "OnAnimatorMove");
			Host.SendMessage(gameObject, "OnAnimatorIK", 0);
			Transform head = _lookWeight > 0f ? GetBoneTransform(HumanBodyBones.Head) : null;
			if (head != null && _lookAt != head.position)
				head.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_lookAt - head.position), _lookWeight);
		}

		public void SetBool(string name, bool value) { _params[name] = value; }
		public bool GetBool(string name) { return _params.TryGetValue(name, out object v) && (bool)v; }
		public void SetFloat(string name, float value) { _params[name] = value; }
		public float GetFloat(string name) { return _params.TryGetValue(name, out object v) ? (float)v : 0f; }
		public void CrossFade(string stateName, float transitionDuration, int layer = -1) { _state = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { _name = _state }; }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return new AnimatorStateInfo(); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) { return new AnimatorTransitionInfo(); }
		/// <summary>
		/// Never in transition here: CrossFade switches state at once, unlike Unity, which blends
		/// over transitionDuration.
		/// </summary>
		public bool IsInTransition(int layer) { return false; }
		public void ForceStateNormalizedTime(float normalizedTime) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public void SetLookAtPosition(Vector3 position) { _lookAt = position; }
		public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { _lookWeight = weight; }
		// A descendant named like the bone (e.g. "Hips"), else null.
		public Transform GetBoneTransform(HumanBodyBones bone) {
			return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == bone.ToString());
		}
	}

	public class Shader : Object {
		/// <summary>
		/// Any name gives a shader here, unlike Unity, which gives null for a shader it can't find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object {
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
		public Color color = Color.white;
		public Texture mainTexture;
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }
		public float GetFloat(string name) { return _floats.TryGetValue(name, out float v) ? v : 0f; }
		public void SetFloat(string name, float value) { _floats[name] = value; }
		public void CopyPropertiesFromMaterial(Material source) {
			color = source.color;
			mainTexture = source.mainTexture;
			foreach (var p in source._floats) _floats[p.Key] = p.Value;
		}
	}

	public class Renderer : Component {
		public bool enabled = true, castShadows = true, receiveShadows = true, useLightProbes;
		public Material[] sharedMaterials = new Material[0];
		/// <summary>
		/// These hand out the shared materials, unlike Unity, whose materials and material give
		/// this renderer its own copies.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
		public Material material {
			get { if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material((Shader)null) }; return sharedMaterials[0]; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		bool _visible;
		// Seen by the cameras while enabled (no culling): OnBecameVisible / OnBecameInvisible to its object as that changes.
		internal override void EngineUpdate() {
			if (_visible != enabled) Host.SendMessage(gameObject, (_visible = enabled) ? "OnBecameVisible" : "OnBecameInvisible");
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }
	public class Texture : Object {
		public int width, height;
		public float mipMapBias;
	}
	// Holds its pixels as bytes: LoadImage keeps the bytes given, EncodeToJPG gives them back.
	public class Texture2D : Texture {
		byte[] _pixels;
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true) {
			this.width = width;
			this.height = height;
			_pixels = new byte[width * height * (format == TextureFormat.RGB24 ? 3 : 4)];
		}
		/// <summary>
		/// Width and height stay as built and any bytes succeed, unlike Unity, which decodes,
		/// resizes and gives false on bad data.
		/// </summary>
		public bool LoadImage(byte[] data) { _pixels = data; return true; }
		public byte[] EncodeToJPG() { return _pixels; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}
	public class RenderTexture : Texture {
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class ParticleSystem : Component {
		public float emissionRate = 10f, startLifetime = 5f, gravityModifier;
	}

	// Walks straight towards its destination at its speed, facing the way it goes.
	public class NavMeshAgent : Behaviour {
		bool _stopped;
		public float speed = 3.5f, stoppingDistance;
		public Vector3 destination { get; set; }
		public bool hasPath { get; private set; }
		public Vector3 velocity { get; set; }
		public Vector3 desiredVelocity { get; private set; }

		public bool SetDestination(Vector3 target) { destination = target; hasPath = true; return true; }
		public void ResetPath() { hasPath = false; velocity = desiredVelocity = Vector3.zero; }
		public void Stop() { _stopped = true; velocity = Vector3.zero; }
		public void Resume() { _stopped = false; }

		internal override void EngineUpdate() {
			if (!hasPath) return;
			Vector3 to = destination - transform.position;
			float distance = to.magnitude;
			desiredVelocity = distance > stoppingDistance ? to / distance * speed : Vector3.zero;
			velocity = _stopped ? Vector3.zero : desiredVelocity;
			if (velocity == Vector3.zero) return;
			transform.position += to / distance * Math.Min(speed * Time.deltaTime, distance);
			if ((to.x != 0f || to.z != 0f)) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
		}
	}

	public class Terrain : Behaviour { }

	// Android's Java bridge: calls do nothing and answer default values (an empty Java object where one is asked for, so that call chains go on).
	public class AndroidJavaObject : IDisposable {
		static T Answer<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
		public T Get<T>(string fieldName) { return Answer<T>(); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(); }
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) { }
	}
}
