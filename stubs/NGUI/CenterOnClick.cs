// Stand-in for NGUI (UI asset): UICenterOnClick (here CenterOnClick), on a list item: a click centers the item in its scroll view.
using UnityEngine;

public class CenterOnClick : MonoBehaviour {
	void OnClick() {
		NGUITools.FindInParents<UICenterOnChild>(gameObject).CenterOn(transform);
	}
}
