/*
 * Packs an action name and a data dictionary into a request; each read of Json builds a fresh map
 * with "action" and "data" keys and serializes it with MiniJSONSS.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSONSS;

public class APIRequest {
    private IDictionary _data;
    private string _action;

    public APIRequest( string action, IDictionary data ) {
        _action = action;
        _data = data;
    }

    public string Json { 
        get {
            var msg = new Dictionary<string, object>();

            msg["action"] = _action;
            msg["data"] = _data;

            string json = MiniJSONSS.Json.Serialize( msg );
            return json;
        }
    }
}
