/*
 * Enlarges and repositions an input field while it is being edited, then restores it. On selection
 * it saves the widget's top and bottom anchor offsets, sets fixed offsets and a 1.5x scale, and
 * shows the first child carrying a UISprite as a backdrop. Deselection or OnInputCompleted
 * restores the saved offsets, hides the backdrop and resets the scale.
 */
using UnityEngine;

public class PTSInput : UIInput
{
	int _aTop;
	int _aBottom;
	GameObject _back;
	bool _edit;
	string _original;

	public bool IsEdit()
	{
		return _edit;
	}

	protected override void OnSelect (bool isSelected)
	{
		_edit= isSelected;
		if(isSelected) {
			UIWidget wdgt= GetComponent<UIWidget>();
			_aTop= wdgt.topAnchor.absolute;
			_aBottom= wdgt.bottomAnchor.absolute;
			wdgt.topAnchor.absolute= 272;
			wdgt.bottomAnchor.absolute= 227;
			wdgt.UpdateAnchors();
			transform.localScale= new Vector3( 1.5f, 1.5f, 1.5f );

			if(_back == null) {
				// The backdrop is searched for only once and then cached in _back.
				for(int i = 0; i < transform.childCount; i++) {
					Transform child= transform.GetChild(i);
					UISprite sprite= child.GetComponent<UISprite>();
					if(sprite != null) {
						_back= sprite.gameObject;
						break;
					}
				}
			}
			_back.SetActive(true);
		}
		else
		{
			// Relies on an earlier selection having stored the offsets and found _back.
			UIWidget wdgt= GetComponent<UIWidget>();
			wdgt.topAnchor.absolute= _aTop;
			wdgt.bottomAnchor.absolute= _aBottom;
			_back.SetActive(false);
			wdgt.UpdateAnchors();
			transform.localScale= Vector3.one;
		}

		base.OnSelect(isSelected);
	}

	public void OnInputCompleted()
	{
		// Does nothing until a selection has located the backdrop.
		if(_back) {
			UIWidget wdgt= GetComponent<UIWidget>();
			wdgt.topAnchor.absolute= _aTop;
			wdgt.bottomAnchor.absolute= _aBottom;
			_back.SetActive(false);
			wdgt.UpdateAnchors();
			transform.localScale= Vector3.one;
			_edit= false;
		}
	}
}
