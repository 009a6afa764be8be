/*
 * Sets every object in list to the given active state; a null list is ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_MQ003 : MonoBehaviour
{
    public List<GameObject> list;

    public void UpdateOnTask(bool show)
    {
        if (list == null)
        {
            return;
        }

        foreach (GameObject obj in list)
        {
            obj.SetActive(show);
        }
    }
}
