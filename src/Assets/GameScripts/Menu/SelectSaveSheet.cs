/*
 * Lets the player choose between a server save game, passed in through Save, and the local one.
 * Next loads the server save and writes it locally. Prev uploads the local save with a serial and
 * leaves the sheet only when the server accepts it. _sending blocks a second upload until the
 * reply arrives.
 */
using System.Collections;
using static SSTools;
using System.Collections.Generic;

public class SelectSaveSheet : MenuSheet {

	private IDictionary _save;
	private bool _sending;

	public IDictionary Save { set { _save = value; } }

	public override void ActivateSheet () {
		base.ActivateSheet ();
		_manager.Notification.CancelActiveMessage();
	}

	public override void OnNextButton () {
		if (_local.LoadServerSave(_save, _data, _api.Offset)) {
			_local.Save(_data);
			_manager.Notification.Add("Server save game loaded!");
			base.OnNextButton ();
		}
		else {
			_manager.Notification.Add("Unable to load server save game!");
		}
	}

	public override void OnPrevButton () {
		if (!_sending) {
			_sending = true;
			// The key from the server record is stored on the profile first, because the serial
			// computed below uses it.
			_local.ActiveProfile.SaveKey = _save["savekey"] as string;
			string save = _local.GetSaveForServer(_data);
			Dictionary<string, object> post = new Dictionary<string, object>();
			post.Add("save", save);
			post.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
			post.Add("id", _local.ActiveProfile.ID);
			_api.SendRequest("/ptsauth/putsave/", post, OnSendSave);
		}
	}

	private void OnSendSave (APIResponse r) {
		_sending = false;
		if (r.IsResponseSuccess()) {
			_local.Save(_data);
			_manager.Notification.Add("Saved to server!", true);
			base.OnPrevButton();
		}
		else {
			// Known server error codes get readable messages. Any other code is shown as is.
			if (r.Error == "errSaveSerial") {
				_manager.Notification.Add("Unable to save, other player playing?", true);
			}
			else if (r.Error == "errNotAvailable") {
				_manager.Notification.Add("Server save game not available!", true);
			}
			else {
				_manager.Notification.Add(r.Error, true);
			}
		}
	}


}
