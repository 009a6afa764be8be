/*
 * Handles the dock talk: it makes sure chapter data is loaded, refuses outbound trips until
 * kill:varu is set, then asks for confirmation and sails.
 */
using UnityEngine.Events;

/// <summary>
/// 无歌村码头的渡船（YierInteraction kind="wuge-dock"）：瓦鲁一伙被打倒前码头被霸占，
/// 之后可乘船往返对岸（航行演出同索鲁章节：SoluChapterPresentation.Sail → SoluChapterVoyage）。
/// </summary>
public static class WugeDockMission
{
    public const string Dock = "无歌村码头";
    public const string FarDock = "无歌村对岸码头";

    public static void Talk(YierTownMap map, UnityAction finish)
    {
        if (map == null || map.Layout == null || SoluChapterVoyage.Active) { finish?.Invoke(); return; }
        // When data is not ready it only refreshes and finishes; the player must talk again.
        if (!SoluChapterClient.Ready) { SoluChapterClient.Refresh(map, ok => finish?.Invoke()); return; }
        // Every map other than FarDock counts as the outbound side.
        bool outbound = map.Layout.mapId != FarDock;
        if (outbound && SoluChapterClient.Flag("kill:varu") == 0)
        {
            SoluChapterStory.Say(map, new[] { "瓦鲁一伙霸占着码头。", "现在开不了船。" }, null, finish);
            return;
        }
        SoluChapterStory.Choice(map, outbound ? "前往对岸？" : "返回无歌村？", "是", () =>
            SoluChapterPresentation.For(map).Sail(outbound ? 163 : 164, outbound ? FarDock : Dock,
                outbound ? "entry" : "boat-arrival", finish), finish);
    }
}
