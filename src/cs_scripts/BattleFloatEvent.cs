using UnityEngine;

/// <summary>
/// 伤害飘字事件：结算处（本机伤害、参战端回放、世界 BOSS）报一次伤害，这里交给战斗画布上的飘字层 ArenaDamageFloat 显示。
/// kind：0=战车 SP 受损 1=打穿 SP 伤到人 2=我方人员 3=敌方 4=闪避（MISS）。
/// 开关与字号取 BattleTuning（ShowDamageFloat / FloatSize）；飘字模板（热更包里的 number 预制体）还没就绪时不飘。
/// </summary>
internal static class BattleFloatEvent
{
    internal const int KindMiss = 4;
    private const string NumberPrefab = "Assets/HotfixRes/Panels/number.prefab";   // 与 ArenaDamageFloat 取的模板同一个
    private static bool templateReady;

    internal static void Emit(Battler target, int amount, int kind, bool critical, bool superCritical = false)
    {
        if (!BattleTuning.ShowDamageFloat || target == null || !TemplateReady())
        {
            return;
        }
        ArenaDamageFloat.Show(target, amount, kind, critical, superCritical, BattleTuning.FloatSize);
    }

    internal static void EmitMiss(Battler target)
    {
        Emit(target, 0, KindMiss, false, false);
    }

    private static bool TemplateReady()
    {
        if (!templateReady)
        {
            templateReady = HunterArenaPreview.LoadEditorAsset<GameObject>(NumberPrefab) != null;
        }
        return templateReady;
    }
}
