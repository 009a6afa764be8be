/*
 * One entry in the lift list. It stores the lift's IDs and shows the id in the text on its second
 * child.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiftItem : MonoBehaviour
{
    public string id;
    internal int index;
    public string locId;
    public string tpId;

    public void Init(LiftData liftData, int index)
    {
        this.id = liftData.id;
        this.index = index;
        this.locId = liftData.locId;
        this.tpId = liftData.tpId;
        this.transform.GetChild(1).GetComponent<Text>().text = id;
    }
}
