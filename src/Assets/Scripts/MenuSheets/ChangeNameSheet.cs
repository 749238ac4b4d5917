/*
 * Lets the player rename the active profile and optionally set a password. OnSaveButton validates
 * the input, SaveProfile posts it to /ptsauth/save/ with the button disabled, and
 * SaveProfileCallback applies the server's id, name, uniqueid and token to the profile and saves
 * it locally. A successful reply may carry a server save, which is handed to SelectSave, or a save
 * key, which triggers an upload of the local save to /ptsauth/putsave/.
 */
using UnityEngine;
using System.Collections.Generic;


public class ChangeNameSheet : MenuSheet
{

    public UIInput ProfileName;
    public UIInput Password;

    public UIButton SaveBtn;

    public SelectSaveSheet SelectSave;

    /// <summary>
    /// Password captured when saving; it is kept only until the reply arrives, then cleared.
    /// </summary>
    private string _pwdvalue;


    public override void ActivateSheet()
    {
        base.ActivateSheet();

        ProfileName.value = _local.ActiveProfile.Name;
        ProfileName.defaultText = _local.ActiveProfile.Name;
    }

    public void OnSaveButton() {

        string profilename = ProfileName.value;
        // Names of 0 to 2 characters are rejected before any request is sent; for example, "ab"
        // stops here.
        if (profilename.Length < 3) {
            _manager.Notification.Add("Profile name must be at least 3 characters!", true);
            return;
        }
            
        // Nothing is sent when the name is unchanged, no password is typed and the profile is
        // already saved. Saved is cleared first, so the profile stays unsaved until a successful
        // reply.
        if (profilename != _local.ActiveProfile.Name || !string.IsNullOrEmpty(Password.value) || !_local.ActiveProfile.Saved) {
            _local.ActiveProfile.Saved = false;
            _local.ActiveProfile.Name = profilename;

            if (string.IsNullOrEmpty(_pwdvalue))
                _pwdvalue = Password.value;

            SaveProfile(_local.ActiveProfile);
        }
    }

    private void SaveProfile(Profile pro) {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("uniqueid", pro.UniqueId);
        parameters.Add("description", SSTools.GetDeviceDescription());

        // With ID 0, only uniqueid and description are sent, so the typed name and password are
        // not part of the request.
        if (pro.ID != 0) {
            parameters.Add("name", pro.Name);
            if (!string.IsNullOrEmpty(_pwdvalue)) {
                parameters.Add("password", _pwdvalue);
                parameters.Add("device", SystemInfo.deviceUniqueIdentifier);
            }
            parameters.Add("id", pro.ID);
        }

        // The button stays disabled until SaveProfileCallback runs, so a second request can't
        // start while one is pending.
        SaveBtn.isEnabled = false;
        _api.SendRequest("/ptsauth/save/", parameters, SaveProfileCallback, null);
    }

    void SaveProfileCallback(APIResponse r) {
        SaveBtn.isEnabled = true;
        // The password is cleared on every reply, whether it succeeded or failed.
        Password.value = string.Empty;
        _pwdvalue = null;

        if (r.IsResponseSuccess()) {
            _local.ActiveProfile.Saved = true;
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Token = r.Dict["token"] as string;

            ProfileName.value = _local.ActiveProfile.Name;

            // A non-empty save string takes precedence, and savekey is checked only when there is
            // none.
            if (r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string)) {
                SelectSave.Save = r.Dict;
                _manager.ActivateSheet(SelectSave);
            }
            else if(r.Dict.Contains("savekey")) {
                _local.ActiveProfile.SaveKey = r.Dict["savekey"] as string;

                string serverSave = _local.GetSaveForServer(_data);
                Dictionary<string, object> send = new Dictionary<string, object>();
                send.Add("save", serverSave);
                send.Add("ss", LocalPlayer.GetSaveSerial(serverSave, _local.ActiveProfile.SaveKey, _api.Offset));
                send.Add("id", _local.ActiveProfile.ID);
                _api.SendRequest("/ptsauth/putsave/", send, OnSendSave, null);
            }

            // This is shown whichever branch ran, and the upload result arrives later through
            // OnSendSave.
            _manager.Notification.Add("Success!", false);
            if (r.Dict.Contains("info"))
                _manager.Notification.Add(r.Dict["info"] as string, true);

            _local.Save(_data);
        }
        else if (r.Error == "errNameNotAvailable") {
            _manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Token = r.Dict["token"] as string;
            _local.ActiveProfile.Saved = true;
            ProfileName.value = _local.ActiveProfile.Name;

            _local.Save(_data);
        }
        else if (r.Error == "errNoAccess") {
            _manager.Notification.Add("Profile not available!", true);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Token = r.Dict["token"] as string;
            _local.ActiveProfile.Saved = false;
            ProfileName.value = _local.ActiveProfile.Name;

            _local.Save(_data);
        }
        else if (r.Error == "errNoDeviceSlots") {
            _manager.Notification.Add("No free devices for that profile!", true);
            _local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
            _local.ActiveProfile.Name = r.Dict["name"] as string;
            _local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
            _local.ActiveProfile.Token = r.Dict["token"] as string;
            _local.ActiveProfile.Saved = false;
            ProfileName.value = _local.ActiveProfile.Name;

            _local.Save(_data);
        }
        else
        {
            // For any other error code the raw code is shown, and the profile keeps the locally
            // edited name with Saved false.
            _manager.Notification.Add(r.Error, true);
        }
    }

    /// <summary>
    /// Only reports the putsave outcome; it does not change local state.
    /// </summary>
    private void OnSendSave(APIResponse r) {
        if (r.IsResponseSuccess())
            _manager.Notification.Add("Saved to server!", true);
        else if (r.Error == "errSaveSerial") 
            _manager.Notification.Add("Unable to save, other player playing?", true);
        else if (r.Error == "errNotAvailable")
            _manager.Notification.Add("Server save game not available!", true);
        else
            _manager.Notification.Add(r.Error, true);
    }
}
