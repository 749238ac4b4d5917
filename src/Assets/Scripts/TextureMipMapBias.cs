/*
 * On start, applies one mip map bias value to every listed texture.
 */
using UnityEngine;

public class TextureMipMapBias : MonoBehaviour {
	public Texture[] Textures;
	public float Bias;
	// Use this for initialization
	void Start () {
		foreach(Texture tex in Textures) {
			tex.mipMapBias = Bias;
		}
	}
}
