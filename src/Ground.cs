/*
 * Clicking the ground clears the current selection through Control.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
    void OnMouseDown()
    {
        Control.Instance.DeselectAll();
    }
}
