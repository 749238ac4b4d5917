/*
 * Tracks the player's total XP toward the next vehicle unlock in the game data's vehicle list. It
 * uses the same segment scheme as the upgrade tracker, announcing each unlock and rolling the
 * overflow into the next vehicle's range as the scroller advances.
 */
using UnityEngine;

public class VehicleProgress : ProgressScroller {



	public FadeAndMove Unlock;
	
	
	private GameDataProperties _data;
	private LocalPlayer _local;
	private VehicleProperties _vp;
	private MenuSheetManager _manager;
	
	private bool _unlock;
	
	public bool Unlocked { get { return _unlock; } }
	
	public void StartProgress (GameDataProperties data, LocalPlayer local, MenuSheetManager manager) {
		

		_data = data;
		_local = local;
		_manager = manager;
		_current = 0;
		ProgressBegin = 1;
		ProgressEnd = 1;
		
		
		int xp = _local.XP;
		// The first vehicle costing more than the XP is the target, and the entry before it starts
		// the segment. The range is therefore only meaningful when Vehicles are ordered by
		// ascending cost.
		for (int i = 0; i < _data.Vehicles.Length; ++i) {
			VehicleProperties vp = _data.Vehicles[i];
			if (vp.UnlockCost > xp) {
				_vp = vp;
				ProgressBegin = xp - ((i > 0) ? _data.Vehicles[i-1].UnlockCost : 0);
				ProgressEnd = vp.UnlockCost - ((i > 0) ? _data.Vehicles[i-1].UnlockCost : 0);
				break;
			}
		}
		base.UpdateProgress();
	}
	
	protected override void UpdateProgress () {
		if (_vp) {
			if (ProgressBegin + _current >= ProgressEnd) {
				
				_unlock = true;
				
				_manager.Notification.Add(_vp.Name + " Unlocked!", true);
				Unlock.Play(_vp.SpriteName);
				
				ProgressBegin = ProgressBegin + _current - ProgressEnd;
				// Total XP including the gain shown so far, used to pick the next locked vehicle.
				int xp = _local.XP + XPBegin + _current;
				XPBegin += _current;
				_current = 0;

				var oldval = _vp;
				
				_vp = null;
				ProgressEnd = 1;
				foreach (var v in _data.Vehicles) {
					if (v.UnlockCost > xp) {
						_vp = v;
						ProgressEnd = v.UnlockCost - oldval.UnlockCost;;
						break;
					}
				}
			}
		}
		base.UpdateProgress();
	}
}
