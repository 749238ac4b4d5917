/*
 * Swaps the sprite, then restarts the position and alpha tweens from their beginning so both play
 * forward together; Start caches the tweens first.
 */
using UnityEngine;


public class FadeAndMove : MonoBehaviour
{
    private TweenAlpha _twAlpha;
    private TweenPosition _twPos;

    // Use this for initialization
    void Start()
    {
        _twAlpha = GetComponent<TweenAlpha>();
        _twPos = GetComponent<TweenPosition>();
    }

    public void Play(string sprite)
    {
        GetComponent<UISprite>().spriteName = sprite;

        _twPos.ResetToBeginning();
        _twPos.PlayForward();

        _twAlpha.ResetToBeginning();
        _twAlpha.PlayForward();
    }
}
