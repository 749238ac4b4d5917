/*
 * Runs a scrolling shop carousel. While the clipped panel moves, the item nearest the panel centre
 * becomes active, and its price and notification texts are shown. The name label is also scaled by
 * how near that item is to the centre. Prices come from the billing service when it is ready, and
 * otherwise the label shows a placeholder. Buying and restoring go through the billing service,
 * with a notification when it isn't ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static SSTools;
using UnityEngine;

public class ShopSheet : MenuSheet {

	public UICenterOnChild CoC;
	public UILabel ItemName;
	
	private UIPanel _panel;
	private Transform _transf;
	
	private List<Transform> _items;
	
	private int _activeItem;
	
	
	protected override void Awake () {
		base.Awake();
		
		_transf = transform;
		_panel = NGUITools.FindInParents<UIPanel>(CoC.gameObject);

		_panel.onClipMove += OnMove;
		CoC.onFinished += OnCenterItem;
			
		UIGrid grid = CoC.GetComponent<UIGrid>();
		// Items keep grid order, and the code needs at least two of them, since index 1 is centred
		// first and items 0 and 1 set the spacing.
		_items = grid.GetChildList();
		_activeItem = 0;
	}

	
	public override void ActivateSheet () {
		base.ActivateSheet ();
		StartCoroutine(InitialSelectItem());
	}

	public override void DeactivateSheet () {
		base.DeactivateSheet ();
		if (_manager) {
			_manager.Notification.CancelActiveMessage();
		}
	}

	private IEnumerator InitialSelectItem () {
		// Waits until the end of the frame before centring on the second item.
		yield return new WaitForEndOfFrame();
		CoC.CenterOn(_items[1]);
	}

	private void OnMove (UIPanel panel) {
		Vector3[] worldCorners = _panel.worldCorners;
		Vector3 center = Vector3.Lerp(worldCorners[0], worldCorners[2], 0.5f);
		
		// Half the spacing between the first two items. For example, items 300 apart give 150, so
		// an item 75 from the centre yields a scale of 1 - 75/150 = 0.5.
		float halfWidth = _items[1].position.x - _items[0].position.x;
		halfWidth /= 2f;
		
		int closest = -1;
		float distance = float.MaxValue;
		// Squared distances are enough for the comparison, so the root is taken only for the
		// winner.
		for (int i = 0; i < _items.Count; ++i) {
			Transform t = _items[i];
			float sqrDist = (center - t.position).sqrMagnitude;
			if (distance > sqrDist) {
				distance = sqrDist;
				closest = i;
			}
		}
	
		if (closest >= 0) {
			distance = (center - _items[closest].position).magnitude;
			OnUpdateScrollWeights(closest, 1f - distance / halfWidth);
		}
	}

	
	private void OnUpdateScrollWeights (int closest, float f) {
		if (closest != _activeItem) {
			_activeItem = closest;
			UpdateItem();
		}
		// f is zero or less once the nearest item is half the spacing or more from the centre, and
		// then the label keeps its last scale.
		if (f> 0) {
			ItemName.transform.localScale = new Vector3(f, f, 1);
		}
	}

	private void OnCenterItem () {
		for (int i = 0; i < _items.Count; ++i) {
			Transform t = _items[i];
			// No match leaves the active item unchanged.
			if (t.gameObject == CoC.centeredObject) {
				_activeItem = i;
				UpdateItem();
			}	
		}
	}

	private void UpdateItem () {
		Tag tag = _items[_activeItem].GetComponent<Tag>();
		if (PTSGlobals.BillerReady) {
			var item = Unibiller.GetPurchasableItemById(_items[_activeItem].name);
			var price = item.localizedPriceString;

			// When the store gives no localized price, the Tag's amount is shown with a euro sign,
			// rounded to two decimals.
			ItemName.text = string.IsNullOrEmpty(price) ? "€" + Math.Round(tag.FloatValue, 2).ToString() : price;

		}
		else {
			ItemName.text = "€?.??";
		}
		_manager.Notification.CancelActiveMessage();
		_manager.Notification.Add(tag.StringValue, false);
		_manager.Notification.Add("Removes Ads!", true);
	}


	public void OnBuyButton () {
		if (PTSGlobals.BillerReady) {

			// The product id is the name of the pressed button's parent, the same names that
			// UpdateItem looks up as ids.
			string productId = UIButton.current.transform.parent.name;
			if (Unibiller.GetPurchaseCount(productId) > 0) {
				_manager.Notification.Add("You already have this item!");
				// An owned product is recorded locally instead of being bought again.
				_local.AddPurchase(productId);
			}
			else {
				Unibiller.initiatePurchase(productId, string.Empty);
			}
		}
		else {
			_manager.Notification.Add("Shop not ready!");
			_manager.Notification.Add("Check your internet connection", true);
			_manager.Notification.Add("and try again!", true);
		}
	}

	public override void OnNextButton () {
		if (PTSGlobals.BillerReady) {
			_manager.Notification.Add("Restoring purchases...", false);
			Unibiller.restoreTransactions();
		}
		else {
			_manager.Notification.Add("Shop not ready!");
			_manager.Notification.Add("Check your internet connection", true);
			_manager.Notification.Add("and try again!", true);
		}
	}
}
