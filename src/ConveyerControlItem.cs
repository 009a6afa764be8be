/*
 * Acts as a floor switch for the ConveyerControl on its parent, which has to exist there. While
 * the player stands in it with directionRecord "Up", it passes value to OnClickBtn once. hasUp
 * then latches and clears when the recorded direction changes, so holding Up does not repeat the
 * call.
 */
using System;
using UnityEngine;

public class ConveyerControlItem : MonoBehaviour
{
    public int value;

    ConveyerControl conveyerControl;
    bool hasUp = false;

    void Start()
    {
        conveyerControl = transform.parent.GetComponent<ConveyerControl>();
    }

	private void OnTriggerStay2D(Collider2D collision)
	{
        // 踩在格子里，按上键
        if (collision.gameObject != null && collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {

            if ("Player".Equals(collision.gameObject.tag))
            {
                if (collision.gameObject.GetComponent<PlayerContorlNew>().directionRecord.Equals("Up"))
                {
					if (hasUp == false)
					{
						hasUp = true;
						conveyerControl.OnClickBtn(value);
					}
                }
                else
				{
					hasUp = false;
				}

            }
        }

    }

}
