/*
 * Offers a store-rating prompt: going back marks it rated with no reward, while going next grants
 * 200 XP once and opens the store page after the sheet deactivates.
 */
using static SSTools;
using UnityEngine;

public class RateSheet : MenuSheet {

	private bool _startRating;

	public override void OnNextButton () {
		base.OnNextButton();
		_startRating = true;
	}

	public override void OnPrevButton () {
		_local.Rated = true;
		_local.Save(_data);
		base.OnPrevButton();
	}

	public override void OnFadeInCompleted () {
		base.OnFadeInCompleted();
		_manager.Notification.Add("Receive +200 XP!");
	}

	public override void DeactivateSheet () {
		base.DeactivateSheet();
		if (_startRating) {
			_startRating = false;
			// Rated guards the reward, so later visits open the store page without granting XP
			// again.
			if (!_local.Rated) {
				_local.Rated = true;
				_local.XP += 200;
				_local.Save(_data);
			}
			StaticInterop.CallShowDetailStorePage();
		}
	}
}
