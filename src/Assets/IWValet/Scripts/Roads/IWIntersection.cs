/*
 * Turns the side a route enters an intersection cell and the side it leaves into a visible arrow.
 * Twelve arrow templates are stored on the cell, one for each ordered pair of different sides.
 * SpawnDirectionArrow picks the matching template and clones it at the template's own position and
 * rotation.
 */
using UnityEngine;

public class IWIntersection : IWCell
{
    /// <summary>
    /// Templates are named entry-to-exit by compass initial and are serialized with the cell while
    /// hidden from the inspector; a template left empty means no arrow for that turn.
    /// </summary>
    [HideInInspector, SerializeField]
    public GameObject N2S;

    [HideInInspector, SerializeField]
    public GameObject S2N;

    [HideInInspector, SerializeField]
    public GameObject E2W;

    [SerializeField, HideInInspector]
    public GameObject W2E;

    [SerializeField, HideInInspector]
    public GameObject N2E;

    [HideInInspector, SerializeField]
    public GameObject N2W;

    [HideInInspector, SerializeField]
    public GameObject S2W;

    [SerializeField, HideInInspector]
    public GameObject S2E;

    [HideInInspector, SerializeField]
    public GameObject E2N;

    [HideInInspector, SerializeField]
    public GameObject E2S;

    [HideInInspector, SerializeField]
    public GameObject W2N;

    [SerializeField, HideInInspector]
    public GameObject W2S;
    
    /// <summary>
    /// Spawns a game object based on the cells rotation and given entry and exit direction
    /// </summary>
    /// <param name="cellentry">
    /// A <see cref="IWDirection"/> with the direction of entry
    /// </param>
    /// <param name="cellexit">
    /// A <see cref="IWDirection"/> with the direction of the exit
    /// </param>
    /// <returns>
    /// A <see cref="GameObject"/> with the spawned arrow 
    /// </returns>
    public override GameObject SpawnDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // Stays null when entry equals exit, when a side is not one of the four compass values, or
        // when the matching template is empty, so the method then returns null.
        GameObject arrow = null;

        // The checks are independent and each tests a different pair, so at most one matches and
        // their order does not matter.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth) {
            arrow = this.N2S;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest) {
            arrow = this.N2W;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast) {
            arrow = this.N2E;
        }

        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth) {
            arrow = this.S2N;
        }

        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest) {
            arrow = this.S2W;
        }

        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast) {
            arrow = this.S2E;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth) {
            arrow = this.E2S;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest) {
            arrow = this.E2W;
        }

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth) {
            arrow = this.E2N;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth) {
            arrow = this.W2S;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth) {
            arrow = this.W2N;
        }

        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast) {
            arrow = this.W2E;
        }
        
        if (arrow != null)
        {
            // The template is left as it is; only the clone is changed and returned.
            GameObject newarrow = Instantiate(arrow) as GameObject;
            
            // Clearing the parent and copying the template's world position and rotation leave the
            // clone at the scene root, exactly where the template sits.
            newarrow.transform.parent = null;
            newarrow.transform.position = arrow.transform.position;
            newarrow.transform.rotation = arrow.transform.rotation;
            // A clone copies the template's active state, so this shows the arrow even when the
            // template is inactive.
            newarrow.SetActive(true);
            
            return newarrow;
        }
        
        return null;
    }
}
