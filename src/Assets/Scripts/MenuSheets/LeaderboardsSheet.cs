/*
 * Hands the API manager to the leaderboard manager when the sheet is initialized.
 */
using UnityEngine;


public class LeaderboardsSheet : MenuSheet
{
    public LeaderboardManager LeaderboardMgr;
    

    public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
    {
        base.Initialize(mgr, api, local, gd);

        LeaderboardMgr.Initialize(api);
    }
}
