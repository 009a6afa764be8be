/*
 * Declares single-method contracts for battle actions, animations, buffs, descriptions, events and
 * numbers. Excute, AnimStart and ExcuteEvent return void and take a finish callback instead of
 * returning a result.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public interface I_Action
{
    void Excute(BattleCommand bc, UnityAction onActionFinish);
}

public interface I_Anim
{
    void AnimStart(Action OnFinishAction);
}

public interface I_BuffGet
{
    List<BuffInstance> GetBuffInstances(int skillLevel);
}

public interface I_Close
{
    void Close();
}

public interface I_Description
{
    string GetDescription(int skillLevel);
}

public interface I_Event
{
    void ExcuteEvent(UnityAction onFinish);
}

public interface I_Number
{
    int[] GetNumber(int level);
}
