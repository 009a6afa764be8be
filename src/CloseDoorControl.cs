/*
 * Swaps which of two object groups is shown each time a collider tagged "Player" enters this
 * trigger. eventStat flips between 0 and 1, and Refresh shows DoorObj0 at 0 and DoorObj1
 * otherwise. Start runs Refresh once, so the scene opens with DoorObj0 shown; leaving the trigger
 * changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloseDoorControl : MonoBehaviour
{
    public List<GameObject> DoorObj0;
    public List<GameObject> DoorObj1;

    private int eventStat;
    void Start()
    {
        Refresh();
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.tag == "Player")
        {
            AudioSEManager.GetInstance().OnUpdownTank();
            eventStat = eventStat == 0 ? 1 : 0;
            Refresh();
        }
    }
    void Refresh()
    {
        if (DoorObj0 != null)
        {
            foreach (var item in DoorObj0)
            {
                item.SetActive(eventStat == 0);
            }
        }
        if (DoorObj1 != null)
        {
            foreach (var item in DoorObj1)
            {
                item.SetActive(eventStat != 0);
            }
        }
        
    }
}
