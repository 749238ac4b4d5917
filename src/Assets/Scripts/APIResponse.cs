/*
 * Unpacks a decoded response dictionary into typed fields once, at construction, and carries along
 * a caller context and an optional APIManager._ResponseCallback. Missing keys leave their fields
 * null, and string fields whose value is not a string also become null through the as casts; data
 * is kept as whatever object it holds.
 */
using System;
using System.Collections;
using UnityEngine;

public class APIResponse {
    private IDictionary _dict;

    private string _status;
    private string _action;
    private string _error;
    private string _error_description;
    private object _data;
    private string _token;
    private object _context;
    private APIManager._ResponseCallback _callback;

    public APIResponse( IDictionary dict, object context, APIManager._ResponseCallback callback = null ) {
        _dict = dict;
        _context = context;
        _callback = callback;

        if ( _dict.Contains( "status" ) ) {
            _status = _dict["status"] as string;
        }

        if ( _dict.Contains( "action" ) ) {
            _action = _dict["action"] as string;
        }

        if ( _dict.Contains( "data" ) ) {
            _data = _dict["data"];
        }

        if ( _dict.Contains( "error" ) ) {
            _error = _dict["error"] as string;
        }

        // The response's "errorLong" key is what ErrorDescription returns.
        if ( _dict.Contains( "errorLong" ) ) {
            _error_description = _dict["errorLong"] as string;
        }

        if ( _dict.Contains( "token" ) ) {
            _token = _dict["token"] as string;
        }
    }

    public APIManager._ResponseCallback Callback { get { return _callback; } }
    public IDictionary Dict { get { return _dict; } }
    public string Action { get { return _action; } }

    public object Data { get { return _data; } }
    public string Error { get { return _error; } }
    public string ErrorDescription { get { return _error_description; } }
    public string Status { get { return _status; } }
    public string Token { get { return _token; } }
    public object Context { get { return _context; } }

    public bool IsResponseSuccess() {
        // Success is judged only by status; a missing or non-string status is null and counts as
        // failure.
        return _status == "ok";
    }
}
