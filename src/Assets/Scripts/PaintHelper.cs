/*
 * Drives one paint-choice button. Initialize sets the button's sprites, enabled state and toggle
 * from the lock and selection flags. A checked toggle passes this helper to the stored callback.
 * Clicking a locked paint shows either an XP shortfall or a prompt to unlock the vehicle first.
 */
using UnityEngine;
using static SSTools;

public class PaintHelper : MonoBehaviour
{
	public UISprite Background;
	public UISprite	Face;
	
	bool _locked;
	UIButton	_button;
	SSNotification	_notification;
	PaintProperties _paintprops;
	CallbackArg _selectedCallback;
	int _idx;

	void Awake()
	{
		_button	= GetComponent<UIButton>();
	}

	public int Index
	{
		get
		{
			return _idx;
		}
	}

  public bool Locked
  {
    get
    {
      return _locked;
    }
  }

  public PaintProperties PaintProps
  {
	get
	{
		return _paintprops;
	}
  }

	public void Initialize(SSNotification notification, PaintProperties pp,
		bool locked, bool selected, int idx, CallbackArg selectedCallback)
	{
		_selectedCallback= selectedCallback;
		_paintprops= pp;
		_notification= notification;
		_idx= idx;
		if(locked) {
			Background.spriteName= "LockedButton";
			Face.spriteName= "Padlock";
			_button.isEnabled= false;	
		}
		else
		{
			Background.spriteName= pp.SpriteName;
			_button.isEnabled= true;
		}
		// A locked paint is never shown as selected.
		GetComponent<UIToggle>().value= selected && !locked;
		Face.gameObject.SetActive(locked);
		_locked= locked;
	}

	public void OnLockClicked()
	{
		// Once the player's XP reaches the vehicle's unlock cost, the shortfall shown is the
		// paint's unlock cost minus the vehicle's XP. For example, 800 - 500 shows "300 XP short".
		if(LocalPlayer.Instance().XP >= _paintprops.Vehicle.UnlockCost) {
			int short_xp= _paintprops.UnlockCost - _paintprops.Vehicle.XP;
			_notification.Add( short_xp.ToString() + " XP short", false ); 
		}
		else {
			_notification.Add( "Unlock vehicle first!", false ); 
		}
	}

	public void OnPaintSelected()
	{
    // Only the switch-on event invokes the callback.
    if (UIToggle.current.value) {
      if (_selectedCallback != null) {
        _selectedCallback(this);
      }
    }
	}
}
