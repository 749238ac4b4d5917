/*
 * Shows a random teaser image from those whose XP threshold the player hasn't reached. Five
 * seconds after fade-in it advances by itself, with a countdown on the label. TexMaxXP[i] pairs
 * with TeasersTextures[i].
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeaserSheet : MenuSheet {

	public UITexture Tex;

	public Texture2D[] TeasersTextures;
	public int[] TexMaxXP;
	public UILabel CloseLabel;
	
	private float _closeTime;
	
	public override void ActivateSheet () {
		base.ActivateSheet();
		List<Texture2D> teasers = new List<Texture2D>();
		for (int i = 0; i < TexMaxXP.Length; ++i) {
			int xp = TexMaxXP[i];
			// An entry is kept when its threshold exceeds the current XP; with none kept, the
			// previous texture stays.
			if (xp > _local.XP) {
				teasers.Add(TeasersTextures[i]);
			}
		}
		
		if (teasers.Count > 0) {
			Tex.mainTexture = teasers[UnityEngine.Random.Range(0, teasers.Count)];
		}
		CloseLabel.text = string.Empty;
		_closeTime = 0;
	}
	
	public override void OnFadeInCompleted () {
		base.OnFadeInCompleted();
		_closeTime = Time.time + 5;
	}
	
	protected override void Update () {
		base.Update();
		if (_closeTime > 0) {
			// Seconds left, rounded, so 0 appears and the sheet advances once under half a second
			// remains.
			int timeleft = Mathf.RoundToInt(_closeTime - Time.time);
			CloseLabel.text = timeleft.ToString();
			if (timeleft == 0) {
				_closeTime = 0;
				OnNextButton();
			}
		}
	}

	public override void DeactivateSheet () {
		base.DeactivateSheet();
		_closeTime = 0;
	}

	public override void OnNextButton () {
		base.OnNextButton();
		_closeTime = 0;
		CloseLabel.text = string.Empty;
	}


}
