using UnityEngine;

// An item of the car selection scroll list: the car's render texture and its shop button.
public class CarItem : MonoBehaviour {
	public UITexture Tex;
	public UIButton ShopButton;

	public void ShowShop(bool show, bool immediate) {
		ShopButton.gameObject.SetActive(show);
	}
}
