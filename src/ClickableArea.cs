/*
 * Marks a clickable tile. CharacterMovement finds it by raycast, and it logs clicks and reports
 * its local position.
 */
using UnityEngine;

public class ClickableArea : MonoBehaviour
{
    void OnMouseDown()
    {
        Debug.Log("Clickable area clicked!");
    }

    public Vector3 desposition()
    {

        return GetComponent<Transform>().localPosition;
    }
}
