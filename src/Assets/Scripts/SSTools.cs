/*
 * Static helpers for aiming projectiles, walking colliders and transform hierarchies, and
 * computing a quadratic Bezier point. Tolerant readers pull typed values out of loosely typed
 * dictionaries, returning 0, false or empty when a key is missing. Strings are encrypted with
 * password-based AES and carried as Base64. Smaller helpers cover hashing, sound, facing and bits.
 * No method keeps state. GetDictFloat delegates to GetFloat, and each public Encrypt/Decrypt wraps
 * a private byte-level pair that derives key and IV the same way, so only the same password and
 * salt reverse an encryption.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

public class SSTools {	

	public delegate void CallbackArg (object arg);
	public delegate void Callback ();	


	/// <summary>
	/// Returns the launch velocity for firing at a fixed elevation angle: a unit vector at that
	/// angle above the horizontal direction, scaled by v = sqrt(g·d²·(tan²+1) / (2·(d·tan − h))).
	/// Example: d = 10, h = 0, 45°, g = 9.81 gives v² = 98.1, so v ≈ 9.9.
	/// </summary>
	public static Vector3 GetProjectileSpeed(Vector3 target, Vector3 origin, float angle){
		Vector3 direction = target - origin;
		float h = direction.y;
		direction.y = 0;
		float distance = direction.magnitude;
		float a = angle * Mathf.Deg2Rad;
		float tan = Mathf.Tan(a);
		direction.y = distance * tan;
		// If the aim line at this angle passes below the target's height, no ballistic speed
		// exists, so a fixed speed of 2 along the aim line is returned.
		if(direction.y < h){
			return 2.0f * direction.normalized;
		} else {
			float speed = Mathf.Sqrt((Physics.gravity.magnitude * Mathf.Pow(distance,2) * (Mathf.Pow(tan,2) + 1)) / (2 * (distance * tan - h)));
			return speed *  direction.normalized;
		}
	}
	
	/// <summary>
	/// Vector3.Angle is unsigned, so the sign comes from direction.y. Example: (1,1,0) gives 45 and
	/// (1,−1,0) gives −45.
	/// </summary>
	public static float ElevationAngle(Vector3 target, Vector3 origin){
		Vector3 direction = target - origin;
		Vector3 flatDirection = new Vector3(direction.x, 0, direction.z);
		float angle = Vector3.Angle(direction, flatDirection);
		if(angle > 90){
			angle = angle - 90;
		} else if(angle < -90){
			angle = angle - 90;
		}
		
		if(direction.y < 0){
			angle = -angle;
		}
		
		return angle;
	}

	/// <summary>
	/// Walks the hierarchy depth-first and changes only colliders that exist and are enabled.
	/// </summary>
	public static void IgnoreCollision(GameObject go, Collider col, bool ignore = true, bool recursive = true){
		
		Collider curr_col = go.collider;
		if(curr_col != null && curr_col.enabled)
			Physics.IgnoreCollision(curr_col, col, ignore);
		
		if(recursive){
			Transform tf = go.transform;
			for(int i = 0; i < tf.childCount; i++){
				IgnoreCollision(tf.GetChild(i).gameObject, col, ignore, recursive);
			}
		}
	}	

	/// <summary>
	/// Searches depth-first and checks each child before its own subtree. A deep match under an
	/// earlier child therefore beats a direct child found later. The parent itself is never
	/// checked, and null means no match.
	/// </summary>
	public static Transform FindChildTransform(string name, Transform parent, bool recursion = true)
	{
		for (int i = 0; i < parent.childCount; i++){
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;
			
			if (recursion && child.childCount > 0){
				Transform tf = FindChildTransform(name, child, true);
				if (tf != null)
					return tf;
			}
		}
		
		return null;
	}	

	/// <summary>
	/// Computes (1−t)²·p0 + 2t(1−t)·c + t²·p1. t = 0 gives p0, t = 1 gives p1, and t = 0.5 gives
	/// 0.25·p0 + 0.5·c + 0.25·p1.
	/// </summary>
	public static Vector3 GetQuadradicBezierArc(Vector3 p0, Vector3 p1, Vector3 c, float t)
	{
		return Mathf.Pow (1 - t, 2) * p0 + 2 * t * (1 - t) * c + Mathf.Pow (t, 2) * p1;
	}	

	/// <summary>
	/// Gets the root transform
	/// </summary>
	/// <returns>The root transform.</returns>
	/// <param name="tf">Tf.</param>
	public static Transform GetRootTransform(Transform tf){
		
		while( tf.parent != null)
			tf = tf.parent;
		
		return tf;
	}

	/// <summary>
	/// Gets the dictionary int.
	/// </summary>
	/// <returns>The dictionary int.</returns>
	/// <param name="key">Key.</param>
	/// <param name="dict">Dict.</param>
	public static int GetDictInt(string key, IDictionary dict){

		if(dict == null)
			return 0;

		if(dict.Contains(key)){

			object val = dict[key];

			// Under the default unchecked context, casting Int64 to int keeps only the low 32
			// bits, so 4294967297 becomes 1.
			if(val is System.Int64){
				return (int)((System.Int64)val);
			}else if(val is System.Int32){
				return (int)val;
			}else{

				int result;
				
				// `as string` gives null for any other type, and TryParse(null) fails, so a boxed
				// double such as 3.0 returns 0.
				if(int.TryParse(val as string, out result))
					return result;
				else
					return 0;
			}
		}else{
			return 0;
		}
	}	

	/// <summary>
	/// Gets the dictionary long.
	/// </summary>
	/// <returns>The dictionary long.</returns>
	/// <param name="key">Key.</param>
	/// <param name="dict">Dict.</param>
	public static long GetDictLong(string key, IDictionary dict){
		
		if(dict == null)
			return 0;
		
		if(dict.Contains(key)){

			object val = dict[key];

			if(val is System.Int64){
				return (long)val;
			}else if(val is System.Int32){
				return (long)((System.Int32)val);
			}else{

				long result;
				
				if(long.TryParse(val as string, out result))
					return result;
				else
					return 0;
			}
		}else{
			return 0;
		}
	}

	public static float GetDictFloat(string key, IDictionary dict){

		if(dict == null)
			return 0;
		
		if(dict.Contains(key)){
			object obj = dict[key];
			return GetFloat(obj);
		}else{
			return 0;
		}
	}

	public static string GetDictString(string key, IDictionary dict){
		
		if(dict == null)
			return string.Empty;
		
		if(dict.Contains(key)){
			// A present key with a non-string value returns null, while a missing key or a null
			// dictionary returns empty.
			string result = dict[key] as string;
			return result;
		}else{
			return string.Empty;
		}
	}

	public static float GetFloat(object val){
		
		// Only double, float and parseable strings produce a value. A boxed int such as 5 falls
		// through to TryParse(null) and returns 0. Strings are parsed with the current culture.
		if (val is System.Double)
			return (float)((double)val);
		else if (val is float)
			return (float)val;
		
		float result;
		if(float.TryParse(val as string, out result))
			return result;
		else
			return 0;
	}

	/// <summary>
	/// Gets the dictionary bool.
	/// </summary>
	/// <returns>The dictionary bool.</returns>
	/// <param name="key">Key.</param>
	/// <param name="dict">Dict.</param>
	public static bool GetDictBool(string key, IDictionary dict){

		if(dict == null)
			return false;
		
		if(dict.Contains(key)){

			object val = dict[key];

			// Only Int32 counts as numeric here, so a boxed long 1 returns false. Strings accept
			// "true" or "false" in any letter case.
			if(val is bool)
				return (bool)val;
			else if(val is int)
				return (int)val != 0;
			else{

				bool result;
				
				if(bool.TryParse(val as string, out result))
					return result;
				else
					return false;
			}
		}else{
			return false;
		}
	}

	#region Encryption

	/// <summary>
	/// Encrypt the specified input using password and salt.
	/// </summary>
	/// <param name="input">Input.</param>
	/// <param name="password">Password.</param>
	/// <param name="salt">Salt.</param>
	public static string Encrypt(string input, string password, byte[] salt){
		
		// Any failure is logged and returns null instead of throwing.
		try{
			return System.Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(input), password, salt));
		}catch(System.Exception ex){
			Debug.Log(ex.Message);
			return null;
		}
	}	

	/// <summary>
	/// Encrypt the specified input using password and salt.
	/// </summary>
	/// <param name="input">Input.</param>
	/// <param name="password">Password.</param>
	/// <param name="salt">Salt.</param>
	private static byte[] Encrypt(byte[] input, string password, byte[] salt){
		
		// Key then IV are drawn in that order from one PBKDF2 stream: 32 bytes for the default
		// 256-bit key, then 16 for the 128-bit block. Decrypt must draw them in the same order.
		Rfc2898DeriveBytes pwdGen    = new Rfc2898DeriveBytes(password, salt);
		MemoryStream       memStream = new MemoryStream();
		Aes                aes       = new AesManaged();
		aes.Key = pwdGen.GetBytes(aes.KeySize / 8);
		aes.IV  = pwdGen.GetBytes(aes.BlockSize / 8);
		
		CryptoStream cryptoStream = new CryptoStream(memStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(input, 0, input.Length);
		// Close flushes the final padded block, so it must come before ToArray or the output is
		// cut short.
		cryptoStream.Close();
		
		return memStream.ToArray();
	}

	/// <summary>
	/// Decrypt the specified input using password and salt.
	/// </summary>
	/// <param name="input">Input.</param>
	/// <param name="password">Password.</param>
	/// <param name="salt">Salt.</param>
	public static string Decrypt(string input, string password, byte[] salt){
		
		try{
			
			// Bad Base64, or a wrong password or salt that breaks the padding check, ends up in
			// the catch and returns null.
			byte[] output = Decrypt(System.Convert.FromBase64String(input), password, salt);
			return System.Text.Encoding.UTF8.GetString(output, 0, output.Length);
		}catch(System.Exception ex){
			Debug.Log(ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Decrypt the specified input using password and salt.
	/// </summary>
	/// <param name="input">Input.</param>
	/// <param name="password">Password.</param>
	/// <param name="salt">Salt.</param>
	private static byte[] Decrypt(byte[] input, string password, byte[] salt){

		Rfc2898DeriveBytes pwdGen    = new Rfc2898DeriveBytes(password, salt);
		MemoryStream       memStream = new MemoryStream();
		Aes                aes       = new AesManaged();
		aes.Key = pwdGen.GetBytes(aes.KeySize / 8);
		aes.IV  = pwdGen.GetBytes(aes.BlockSize / 8);
		
		CryptoStream cryptoStream = new CryptoStream(memStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(input, 0, input.Length);
		cryptoStream.Close();
		
		return memStream.ToArray();
	}

	public static byte[] GetMD5(string data){

		// Returns the 16-byte digest of the UTF-8 bytes.
		var md5 = new MD5CryptoServiceProvider();
		return md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
	}

	public static string GetBase64(byte[] data){

		return System.Convert.ToBase64String(data);
	}

	public static byte[] GetBytes(string base64string){
	
		return System.Convert.FromBase64String(base64string);
	}

	#endregion

	#region sfx	

	public static void PlayOneShot(AudioSource audio, AudioClip clip){

		// Sets the source's own volume, which also applies to anything that source is already
		// playing.
		audio.volume = LocalPlayer.Instance().SoundFxVolume;
		audio.PlayOneShot(clip);
	}

	/// <summary>
	/// Looks at targets
	/// </summary>
	/// <param name="transf">Transf.</param>
	/// <param name="target">Target.</param>
	public static void LookAtTarget(Transform transf, Transform target){
		// Flattening the target to the viewer's height limits the turn to yaw.
		Vector3 newTarget = target.position;
		newTarget.y = transf.position.y;
		transf.LookAt(newTarget);
	}

	#endregion

	/// <summary>
	/// Gets the device description.
	/// </summary>
	/// <returns>The device description.</returns>
	public static object GetDeviceDescription(){
		return SystemInfo.deviceModel + ", " + SystemInfo.graphicsDeviceName;
	}

	/// <summary>
	/// Determines whether this instance is parent transform the specified tf parent.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is parent transform the specified tf parent; otherwise, <c>false</c>.
	/// </returns>
	/// <param name="tf">Tf.</param>
	/// <param name="parent">Parent.</param>
	public static bool IsParentTransform(Transform tf, Transform parent){

		// Starts from tf itself, so this is true when tf equals parent. A null tf returns false.
		for(Transform tmp = tf; tmp != null; tmp = tmp.parent)
		{
			if(tmp == parent)
				return true;
		}

		return false;
	}

	public static uint RotateLeft(uint value, int count)
	{
		// C# masks uint shift counts to five bits, so count 0 returns value unchanged. Example:
		// RotateLeft(0x80000001, 1) gives 0x00000003.
		return (value << count) | (value >> (32 - count));
	}
	
	public static uint RotateRight(uint value, int count)
	{
		return (value >> count) | (value << (32 - count));
	}

	public static int GetArrayLength(object[] ar)
	{
		// Counts the entries before the first null, or returns the full length if there is none.
		// Example: [a, b, null, c] gives 2.
		int length = 0;

		for (; length < ar.Length; length++)
		{
			if(ar[length] == null)
				return length;
		}

		return length;
	}

	/// <summary>
	/// Squared distance between two 2D points
	/// </summary>
	public static float cDistanceSq(float x0, float y0, float x1, float y1) 
	{
		// Example: (0,0) and (3,4) give 25.
		float dx = Mathf.Abs(x0 - x1);
		float dy = Mathf.Abs(y0 - y1);
		return dx*dx + dy*dy;
	}
}
