/*
 * Runs one menu sheet at a time, switching through a fade of the Overlay alpha tween.
 * ActivateSheet fades out the current sheet by playing the overlay in reverse; OnFadeOutCompleted
 * then deactivates the old sheet, activates the new one and plays the overlay forward a frame
 * later. OnFadeInCompleted tells the sheet and retries any queued sheet. The first activation has
 * no previous sheet and skips the fade-out.
 */
using UnityEngine;
using System.Collections;


public class MenuSheetManager : MonoBehaviour {
    public TweenAlpha Overlay;
    public SSNotification Notification;

    private MenuSheet _active;
    private MenuSheet _prev;
    private MenuSheet _autoactivate;

    private EventDelegate _fadeInEventDelegate;
    private EventDelegate _fadeOutEventDelegate;

    public MenuSheet ActiveSheet {
        get { return _active; }
    }

    // Use this for initialization
    void Start ()
    {
        Overlay.gameObject.SetActive(true);

        _fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
        _fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
    }

    // Update is called once per frame
    void Update ()
    {
    }

    void OnFadeOutCompleted()
    {
        if (_prev)
            _prev.DeactivateSheet();

        if (_active) {
            _active.ActivateSheet();
            _active.OnFadeInStarted();
        }

        Overlay.RemoveOnFinished(_fadeOutEventDelegate);
        Overlay.SetOnFinished(_fadeInEventDelegate);
        StartCoroutine(StartFadeIn());
    }

    IEnumerator StartFadeIn() {
        yield return new WaitForEndOfFrame();
        Overlay.PlayForward();
    }

    void OnFadeInCompleted()
    {
        Overlay.RemoveOnFinished(_fadeInEventDelegate);

        if (_active) {
            _active.OnFadeInCompleted();

            // The queued sheet is dropped only once accepted.
            if (_autoactivate != null && ActivateSheet(_autoactivate)) {
                _autoactivate = null;
            }
        }
    }

    public bool ActivateSheet(MenuSheet sheet)
    {
        // Asking for the active sheet succeeds without any fade.
        if (_active == sheet)
            return true;

        // A non-empty onFinished list means a fade is running, so the request is refused with
        // false.
        if (Overlay.onFinished.Count > 0)
            return false;

        Overlay.onFinished.Clear();

        _prev = _active;
        _active = sheet;

        if (_prev)
        {
            Overlay.SetOnFinished(_fadeOutEventDelegate);
            _prev.OnFadeOutStarted();
            Overlay.PlayReverse();
        }
        else
        {
            sheet.ActivateSheet();
            sheet.OnFadeInStarted();

            Overlay.SetOnFinished(_fadeInEventDelegate);
            Overlay.value = 1f;
            Overlay.PlayForward();
        }

        return true;
    }

    /// <summary>
    /// Only the latest refused sheet is kept and retried after the next fade-in.
    /// </summary>
    public void AutoActivateSheet(MenuSheet sheet) {
        if (!ActivateSheet(sheet)) {
            _autoactivate = sheet;
        }
    }

}
