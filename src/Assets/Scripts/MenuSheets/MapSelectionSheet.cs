/*
 * On activation shows the main ad if ready and the player's XP; fade-in posts a notice. Next
 * saves, sets the level name and loads the loader scene.
 */
using UnityEngine;


public class MapSelectionSheet : MenuSheet
{
    public UILabel XPValue;

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        if (_local.MainAdReady)
            _local.ShowMainAd(true);

        XPValue.text = _local.XP.ToString();
    }

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();

        _manager.Notification.Add("Map selection is coming soon!", true);
    }

    public override void OnNextButton()
    {
        _local.Save(_data);
        PTSGlobals.NextLevelName = "BusPro";
        Application.LoadLevel("LevelLoader");
    }
}
