/*
 * Keeps a trigger box half a unit out from the player on the side it faces, and reacts to whatever
 * that box enters. PlayerControl calls SetDirection on each step, and Start faces it down. On
 * entry the tag picks the action: DoorToScene and DoorControl call the component of the same name,
 * Item goes to GameManager.OnFaceItem, and Bed does nothing.
 */
using UnityEngine;

public class PlayerControlFace : MonoBehaviour
{
    internal string direction;

    private void Start()
    {
        this.direction = "Down";
        SetDirection(direction);
    }

    internal void SetDirection(string onPressDirection)
    {
        float baseOffset = 0.5f;
        this.direction = onPressDirection;
        switch (onPressDirection)
        {
            case "Up":
                this.transform.GetComponent<BoxCollider2D>().offset = new Vector2(0, baseOffset);
                break;
            case "Left":
                this.transform.GetComponent<BoxCollider2D>().offset = new Vector2(-baseOffset, 0);
                break;
            case "Down":
                this.transform.GetComponent<BoxCollider2D>().offset = new Vector2(0, -baseOffset);
                break;
            case "Right":
                this.transform.GetComponent<BoxCollider2D>().offset = new Vector2(baseOffset, 0);
                break;
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject != null)
        {
            if (other.gameObject.tag == "Bed")
            {
            }
            else if (other.gameObject.tag == "DoorToScene")
            {
                // GetComponent returns null when a tagged object lacks the component, and the call
                // then throws, so objects with this tag or DoorControl need the matching script.
                other.gameObject.GetComponent<DoorToScene>().OnEnter();
            }
            else if (other.gameObject.tag == "DoorControl")
            {
                other.gameObject.GetComponent<DoorControl>().OnDoorOpen();
            }
            else if (other.gameObject.tag == "Item")
            {
                GameManager.GetInstance().OnFaceItem(other.gameObject);
                
            }
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
    }
}
