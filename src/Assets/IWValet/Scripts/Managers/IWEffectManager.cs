using UnityEngine;

public class IWEffectManager : MonoBehaviour
{
    private static IWEffectManager _instance;
    
    public static IWEffectManager Instance { get { return _instance; } }
    
    public GameObject[] Effects;
    
    void Awake() {
        // Each Awake overwrites the instance, so the last manager to wake wins. Instance stays
        // null before any Awake runs.
        _instance = this;
    }
    
    /// <summary>
    /// Activate or Deactivate given environment effect
    /// </summary>
    /// <param name="effectNumber">
    /// Effect number
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <param name="active">
    /// Boolean if you want to activate or deactivate
    /// A <see cref="System.Boolean"/>
    /// </param>
    public void ActivateEffect(int effectNumber, bool active)
    {
        // An effect number past the end of Effects does nothing instead of throwing.
        if (effectNumber >= Effects.Length)
        {
            return;
        }
        
        Effects[effectNumber].SetActive(active);
    }
}
