/*
 * Selects battlers in a sector. Open places the singleton at the raised start with a fixed 4 by 15
 * scale and turns it toward the target. After one physics step it reports every listed battler
 * whose isRangeSelect is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RangeSelectSector : MonoBehaviour
{
    private static RangeSelectSector instance;

    public static RangeSelectSector GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Open(List<Battler> targets, Vector3 startpos, Vector3 targetpos, bool ishow, UnityAction<List<Battler>> onfinsih)
    {
        startpos = startpos + new Vector3(0.0f, 0.36f, 0.0f);
        transform.localScale = new Vector3(4f, 15f, 1);

        transform.position = startpos;
        Vector2 dir = startpos - targetpos;
        // dir points from the target to the start. A target straight below gives Angle(down, up) =
        // 180 and a rotation of 0; a target straight above gives -180.
        float angle = -(180 - Vector2.Angle(Vector2.down, dir));
        transform.localEulerAngles = new Vector3(0, 0, angle);

        // The visible sprite is on child 0, so ishow toggles that child's renderer, not the
        // root's.
        transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = ishow;
        gameObject.SetActive(true);

        StartCoroutine(CalcRangeSelctCoroutine(targets, onfinsih));
    }

    IEnumerator CalcRangeSelctCoroutine(List<Battler> targets, UnityAction<List<Battler>> onfinsih)
    {
        yield return new WaitForFixedUpdate();

        List<Battler> hitTargets = new List<Battler>();
        foreach (Battler battler in targets)
        {
            if (battler.isRangeSelect)
            {
                hitTargets.Add(battler);
            }
        }

        onfinsih(hitTargets);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

}
