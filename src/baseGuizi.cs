/*
 * A saved scene object: AutoSetKeys gives it the key it is saved under and records whether it
 * starts active as DefaultValue.
 */
using UnityEngine;

public class baseGuizi : MonoBehaviour
{
    public string saveOpenInfoKey;
    public bool DefaultValue;
}
