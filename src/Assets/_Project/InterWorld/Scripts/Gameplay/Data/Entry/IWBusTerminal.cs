/*
 * Keeps four arrow objects for a cell and deactivates all of them each time the component is
 * enabled, so none shows until other code activates one.
 */
using UnityEngine;

public class IWBusTerminal : IWCell
{
    public GameObject EnterTurnRight;
    public GameObject EnterTurnLeft;
    public GameObject ExitTurnRight;
    public GameObject ExitTurnLeft;

    public void ResetDirectionArrows()
    {
        this.EnterTurnLeft.SetActive(false);
        this.EnterTurnRight.SetActive(false);
        this.ExitTurnLeft.SetActive(false);
        this.ExitTurnRight.SetActive(false);
    }

    void OnEnable()
    {
        this.ResetDirectionArrows();
    }
}
