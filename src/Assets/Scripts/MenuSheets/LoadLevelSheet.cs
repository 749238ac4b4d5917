/*
 * Opening this sheet immediately switches to the LevelLoader scene.
 */
using UnityEngine;


public class LoadLevelSheet : MenuSheet
{

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        Application.LoadLevel("LevelLoader");
    }
}
