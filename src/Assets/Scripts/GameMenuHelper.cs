/*
 * Clears the click handlers on every listed button when it wakes, so only handlers added
 * afterwards run. The last helper to wake is exposed as Instance, and each button field must be
 * assigned or Awake throws.
 */
using UnityEngine;

public class GameMenuHelper : MonoBehaviour 
{

    public UIButton ExitButton;
    public UIButton QuitYes;
    public UIButton QuitNo;
    public UIButton PausePhoto;
    public UIButton ReplayPhoto;
    public UIButton DriverCamera;
    public UIButton DevCompleteMission;
    public UIButton Headlights;
    public UILabel CameraName;

    private static GameMenuHelper _instance;
    void Awake() 
    {
        ExitButton.onClick.Clear();
        QuitNo.onClick.Clear();
        QuitYes.onClick.Clear();
        PausePhoto.onClick.Clear();
        ReplayPhoto.onClick.Clear();
        DriverCamera.onClick.Clear();
        DevCompleteMission.onClick.Clear();
        Headlights.onClick.Clear();

        _instance = this;
    }

    public static GameMenuHelper Instance
    {
        get
        {
            return _instance;
        }
    }
}
