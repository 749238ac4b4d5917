using UnityEngine;

// The LevelLoader scene's script: loads the level the menu or the game picked.
public class NextLevelLoader : MonoBehaviour {
	void Start() {
		Application.LoadLevel(PTSGlobals.NextLevelName);
	}
}
