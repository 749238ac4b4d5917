using UnityEngine;

// The menu's text fields, as the scene file holds them.
public static partial class Scenes {
	// A text field that grows above the keyboard while the player types (PTSInput): its widget, the backdrop shown meanwhile.
	public static PTSInput TextField(GameObject parent, string name) {
		PTSInput input = Add<PTSInput>(parent, name);
		input.gameObject.AddComponent<UIWidget>();
		Add<UISprite>(input.gameObject, name + "Back").gameObject.SetActive(false);
		input.onSubmit.Add(new EventDelegate(input, "OnInputCompleted"));
		return input;
	}
}
