/*
 * Sends JSON requests to the game servers as Unity coroutines and hands each reply to the caller's
 * callback as an APIResponse. A request dictionary is serialized to JSON and paired with a serial:
 * the base64 of an MD5 over Offset, "SS", the JSON and Offset again. GET-style calls put the
 * base64 JSON and the serial in the query string. PostRequest sends the JSON as the body and puts
 * only the serial in the query. Any ETag a response returns is kept and sent on later requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSONSS;
using static SSTools;
using UnityEngine;

public class APIManager : MonoBehaviour {
	
	public delegate void _ResponseCallback(APIResponse r);
	
	private string _ETag; 
	
	public string Offset = "YOUR_API_SALT";
	public string Server = "http://ptsweb.studio.example";
	public string DuxServer = "http://studio.example:10000";
	
	
	
	
	void Start () {
		
	}
	
	void Update () {

	}
	
	public void SendRequest (string url, IDictionary request, _ResponseCallback callback, object context = null) {
		StartCoroutine(_SendRequest(Server, url, request, context, callback));
	}

	public void PostRequest (string url, IDictionary post, _ResponseCallback callback, object context = null) {
		StartCoroutine(_SendRequest(Server, url, post, context, callback, true));
	}

	private IEnumerator _SendRequest (string server, string url, IDictionary request, object context, _ResponseCallback callback, bool post = false) {
		// Only the path is escaped; the server prefix is used as given.
		url = server + Uri.EscapeUriString(url);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/x-www-form-urlencoded");
		if (_ETag != null) {
			headers.Add("ETag", _ETag);
		}
		byte[] postbytes = null;
		if (request != null) {
			// The serial hashes the same JSON text that is sent below. A null request sends no
			// data and no serial.
			string serial = SSTools.GetBase64(SSTools.GetMD5(Offset + "SS" + Json.Serialize(request) + Offset));
			
			byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(request));
			if (post) {
				postbytes = bytes;
				url += "?serial=" + Uri.EscapeDataString(serial);
			}
			else {
				url += "?data=" + Uri.EscapeDataString(SSTools.GetBase64(bytes)) + "&serial=" + Uri.EscapeDataString(serial);
			}
		}
		
		if (PTSGlobals.Beta) {
			Debug.Log("APIManager: " + url + ", send size=" + url.Length);
		}

		WWW w = new WWW(url, postbytes, headers);
		yield return w;
		// HTTP failures do not throw. The callback gets a dictionary with status "HTTP Error", the
		// raw error and the URL.
		if (!string.IsNullOrEmpty(w.error)) {
			Dictionary<string, string> errDict = new Dictionary<string, string>();
			errDict.Add("status", "HTTP Error");
			errDict.Add("error", w.error);
			errDict.Add("errorLong", "ERROR: URL=" + url);
			w.Dispose();
			callback(new APIResponse(errDict, context, callback));
			yield break;
		}
		string result = w.text;
		if (w.responseHeaders.ContainsKey("ETag")) {
			_ETag = w.responseHeaders["ETag"];
		}
		w.Dispose();
		
		// An empty body still calls back, with an empty dictionary. A body that is not a JSON
		// object becomes a null dictionary through the as cast.
		if (result != null && result.Length > 0) {
			APIResponse apir = new APIResponse(Json.Deserialize(result) as IDictionary, context, callback);
			callback(apir);
		}
		else {
			callback(new APIResponse(new Dictionary<string, string>(), context, callback));
		}
    }

	/// <summary>
	/// Uses the same pipeline against DuxServer, always GET-style.
	/// </summary>
	public void SendDuxRequest (string url, IDictionary request, _ResponseCallback callback, object context = null) {
		StartCoroutine(_SendRequest(DuxServer, url, request, context, callback));
	}
}
