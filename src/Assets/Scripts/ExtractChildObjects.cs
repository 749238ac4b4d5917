/*
 * Marks a spawned root whose MainObject and Objects CarGameManager unparents.
 */
using UnityEngine;

public class ExtractChildObjects : MonoBehaviour
{
    public GameObject MainObject;
    public GameObject[] Objects;
}
