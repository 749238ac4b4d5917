/*
 * Tracks a vehicle's progress toward its next paint or upgrade unlock. StartProgress merges the
 * vehicle's paints and upgrades into one list sorted by unlock cost. It picks the first entry
 * costing more than the vehicle's XP and sets the slider range to the gap since the previous
 * entry. While the scroller runs, UpdateProgress detects a full bar, announces the unlock, carries
 * the overflow into the next segment and targets the next costlier entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one unlock cost together with either a paint or an upgrade; StartProgress sets exactly one
/// of the two.
/// </summary>
public class UpgradeUnlockData {
	public PaintProperties paint;
	public UpgradeProperties upgrade;
	public int unlockvalue;
	public UpgradeUnlockData (PaintProperties p, UpgradeProperties up, int unlock) {
		paint = p;
		upgrade = up;
		unlockvalue = unlock;
	}
}

public class UpgradeProgress : ProgressScroller {

	public UISprite VehicleIcon;
	
	public FadeAndMove Unlock;
	
	
	private GameDataProperties _data;
	private LocalPlayer _local;
	private VehicleProperties _vp;
	private MenuSheetManager _manager;
	private UpgradeUnlockData _upgrade;
	
	private int _unlockXP;
	
	
	private bool _unlock;
	
	public bool Unlocked { get { return _unlock; } }
	
	private List<UpgradeUnlockData> _unlockables = new List<UpgradeUnlockData>();
	
	public void StartProgress (GameDataProperties data, LocalPlayer local, MenuSheetManager manager, VehicleProperties vp) {

		_vp = vp;
		_data = data;
		_local = local;
		_manager = manager;
		
		VehicleIcon.spriteName = _vp.SpriteName;
		
		ProgressBegin = 1;
		// If nothing costs more than the vehicle's XP, _upgrade stays null and the 1/1 range shows
		// a full bar.
		ProgressEnd = 1;
		
		_unlockXP = _vp.XP;
		
		foreach (PaintProperties pp in _vp.Paints) {
			_unlockables.Add(new UpgradeUnlockData(pp, null, pp.UnlockCost));
		}
		foreach (UpgradeProperties up in _vp.Upgrades) {
			_unlockables.Add(new UpgradeUnlockData(null, up, up.UnlockCost));
		}
		// Sorts ascending by cost, so the first entry above the XP is the next unlock and the one
		// before it starts the segment.
		_unlockables.Sort((x, y) => x.unlockvalue - y.unlockvalue);

		for (int i = 0; i < _unlockables.Count; ++i) {
			UpgradeUnlockData d = _unlockables[i];
			if (d.unlockvalue > _unlockXP) {
				// With costs 100 and 300 and XP 150, i is 1, so ProgressBegin is 50 and
				// ProgressEnd is 200, which shows the bar at 25%.
				ProgressBegin = _unlockXP - ((i > 0) ? _unlockables[i-1].unlockvalue : 0);
				ProgressEnd = d.unlockvalue - ((i > 0) ? _unlockables[i-1].unlockvalue : 0);
				_upgrade = d;
				break;
			}
		}
		base.UpdateProgress();
	}
	
	protected override void UpdateProgress () {
		
		if (_upgrade != null) {
			if (ProgressBegin + _current >= ProgressEnd) {
				
				_unlockXP += _current;
				
				_unlock = true;
				
				_manager.Notification.Add((_upgrade.paint != null ? "New Paint" : "New Upgrade") + " Unlocked!", true);
				Unlock.Play(_upgrade.paint != null ? _upgrade.paint.SpriteName : _upgrade.upgrade.SpriteName);

				// Overflow past the threshold carries into the new segment. With 190 of 200 plus a
				// gain of 20, the new segment starts at 10.
				ProgressBegin = ProgressBegin + _current - ProgressEnd;
				XPBegin += _current;
				_current = 0;

				var oldval = _upgrade;
				
				_upgrade = null;
				ProgressEnd = 1;
				foreach (var ud in _unlockables) {
					if (ud.unlockvalue > _unlockXP) {
						_upgrade  = ud;
						ProgressEnd = ud.unlockvalue - oldval.unlockvalue;;
						break;
					}
				}
			}
		}
		base.UpdateProgress();
	}
}
