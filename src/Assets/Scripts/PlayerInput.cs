/*
 * Abstract base for player input: subclasses supply throttle, brake, steer and handbrake values
 * through GetInput, while the base class links HUD buttons to callbacks that the owner provides.
 * BindCallbacks stores the door, left, right and horn delegates. Horn presses reach their delegate
 * through a press listener subscribed in Start, and OnDirLeft and OnDirRight invoke theirs when
 * called. The Show methods toggle the button objects, and SetDirLights tints the direction
 * sprites.
 */
using UnityEngine;

// base class for player input with the HUD's door, direction and horn buttons
public abstract class PlayerInput : MonoBehaviour
{
    public GameObject       Doors;
    public GameObject       DirLeft;
    public GameObject       DirRight;
    public GameObject       Horn;
    protected SSTools.Callback          _doorsAction;
    protected SSTools.Callback          _DirLeftAction;
    protected SSTools.Callback          _DirRightAction;
    protected SSTools.CallbackArg       _HornAction;

    /// <summary>
    /// Out parameters force every subclass to assign all four values on each call.
    /// </summary>
    public abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput);

    protected virtual void Start()
    {
        if (Horn != null)
        {
            // The listener passes the pressed state on both press and release, so the horn
            // callback gets true and then false.
            UIEventListener.Get(Horn).onPress += OnHornPress;
        }
    }

	protected virtual void Update()
	{
	}

    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }

    private void OnHornPress(GameObject go, bool state)
    {
        // Until BindCallbacks supplies a horn delegate, presses are ignored.
        if (_HornAction != null)
        {
            _HornAction(state);
        }
    }

	/// <summary>
	/// All four delegates are replaced together, so a null argument clears that action.
	/// </summary>
	public virtual void BindCallbacks(SSTools.Callback doorsAction, SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn)
	{
		_doorsAction = doorsAction;
        _DirLeftAction = dirleft;
        _DirRightAction = dirright;
        _HornAction = horn;
	}

    public void ShowDoors(bool show)
    {
        if (Doors)
        {
            Doors.SetActive(show);
        }
    }

    public void ShowDirections(bool show)
    {
        if (DirRight)
        {
            DirRight.SetActive(show);
        }
        if (DirLeft)
        {
            DirLeft.SetActive(show);
        }
    }

    public void ShowHorn(bool show)
    {
        if (Horn)
        {
            Horn.SetActive(show);
        }
    }

    public void OnDirLeft()
    {
        if (_DirLeftAction != null)
            _DirLeftAction();
    }

    public void OnDirRight()
    {
        if (_DirRightAction != null)
            _DirRightAction();
    }
    
    public virtual void Show(bool show)
    {
        this.gameObject.SetActive(show);
    }


    // util
    public void SetDirLights(bool left, bool right, bool on)
    {
        // Only an active button is recoloured; a button not on is reset to white. For example,
        // SetDirLights(true, false, true) turns left green and right white.
        if (DirLeft != null && DirLeft.activeSelf)
        {
            if (left)
            {
                if (on)
                {
                    DirLeft.GetComponent<UISprite>().color = Color.green;
                }
                else
                {
                    // default
                    DirLeft.GetComponent<UISprite>().color = Color.white;
                }
            }
            else
            {
                DirLeft.GetComponent<UISprite>().color = Color.white;
            }
        }
        if (DirRight != null && DirRight.activeSelf)
        {
            if (right)
            {
                if (on) {
                    DirRight.GetComponent<UISprite>().color = Color.green;
                }
                else
                {
                    DirRight.GetComponent<UISprite>().color = Color.white;
                }
            }
            else
            {
                DirRight.GetComponent<UISprite>().color = Color.white;
            }
        }
    }
}
