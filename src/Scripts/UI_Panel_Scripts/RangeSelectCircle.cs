/*
 * Tests which battlers fall inside a circle. Open places the singleton at the target, shows or
 * hides its sprite, and after one physics step passes every listed battler whose isRangeSelect is
 * set to the callback. The object stays active until Close is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RangeSelectCircle : MonoBehaviour
{
    private static RangeSelectCircle instance;

    Vector3 targetpos;
    private bool ishow;

    public static RangeSelectCircle GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Open(List<Battler> targets, Vector3 targetpos, bool ishow, UnityAction<List<Battler>> onfinsih)
    {
        this.targetpos = targetpos;
        this.ishow = ishow;
        this.transform.position = targetpos;
        gameObject.SetActive(true);
        // Hiding the sprite affects only drawing. The object is still active and the selection
        // still runs.
        this.GetComponent<SpriteRenderer>().enabled = ishow;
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
