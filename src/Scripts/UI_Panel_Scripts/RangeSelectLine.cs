/*
 * Selects battlers along a line. Open stretches and rotates the singleton between a raised start
 * and the target. After one physics step it reports every listed battler whose isRangeSelect is
 * set, as the circle version does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RangeSelectLine : MonoBehaviour
{
    private static RangeSelectLine instance;


    public static RangeSelectLine GetInstance()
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
        // The start is lifted 0.36 units on y. The x scale is twice the distance minus 1, so a
        // distance of 2 gives a scale of 3.
        startpos = startpos + new Vector3(0.0f, 0.36f, 0.0f);
        float distance = Vector3.Distance(startpos, targetpos);
        float scaleFrom = distance * 2 - 1;
        transform.localScale = new Vector3(scaleFrom, 0.5f, 1);

        transform.position = targetpos;
        Vector2 dir = startpos - targetpos;
        // Vector2.Angle is unsigned (0 to 180), so the sign is flipped when the target is above
        // the start. A target straight above the start gives -90.
        float angleX = Vector2.Angle(Vector2.right, dir);
        if (targetpos.y > startpos.y)
        {
            angleX = -angleX;
        }
        transform.localEulerAngles = new Vector3(0, 0, angleX);
        gameObject.SetActive(true);
        GetComponent<SpriteRenderer>().enabled = ishow;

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
