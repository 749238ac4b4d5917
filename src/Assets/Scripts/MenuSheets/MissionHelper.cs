/*
 * Holds one mission entry's data and UI references, and forwards OnChecked to OnCheckedCallback
 * when one is set.
 */
using UnityEngine;

public class MissionHelper : MonoBehaviour
{
    public MissionProperties Mission;
    public int MissionIdx;
    public int Level;

    public GameObject Locked;

    public UILabel NumberLabel;
    public UISprite Background;
    public SSTools.Callback OnCheckedCallback;

    public void OnChecked() {
        if (OnCheckedCallback != null)
            OnCheckedCallback();
    }

}
