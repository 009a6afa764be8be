/*
 * Tells the player how many unclaimed hidden items or tanks lie within three tiles of the avatar,
 * and gives the east-west and north-south steps to the closest one. Every path returns a message
 * string, including when the game state is not ready or a battle is loaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// Nearby unclaimed Event_HideItem/Event_HideTank objects are ranked by Manhattan distance to the avatar.
public static class HiddenItemDetector
{
    public const string ItemId = "region_detector";

    public static string Scan()
    {
        var game = GameManager.GetInstance();
        var save = SaveManager.GetSavePlayer();
        if (null == game || null == game.player || null == game.gameSceneRoot || null == save)
        {
            return "现在无法探测。";
        }
        if (SceneManager.GetSceneByName("Battle").isLoaded)
        {
            return "战斗中无法探测。";
        }

        // A hidden item counts only if it is active, has a positive count, has an item id that is
        // neither empty nor the text "null", and its event stat in the save is still 0. Hidden
        // tanks use IsUnclaimed instead. Both must be within 3.01 tiles on each axis. Candidates
        // sort by Manhattan distance, with the GameObject name breaking ties, so an offset of
        // (1,3) at distance 4 ranks before (3,2) at distance 5.
        var positions = game.gameSceneRoot.GetComponentsInChildren<Event_HideItem>()
            .Where(e => e.isActiveAndEnabled
                && e.getItemNum > 0 && !string.IsNullOrEmpty(e.getItemId) && e.getItemId != "null"
                && save.GetEventStat(game.GetEventId(e.gameObject)) == 0
                && Mathf.Abs(e.transform.position.x - game.player.transform.position.x) <= 3.01f
                && Mathf.Abs(e.transform.position.y - game.player.transform.position.y) <= 3.01f)
            .Select(e => e.transform)
            .Concat(game.gameSceneRoot.GetComponentsInChildren<Event_HideTank>()
                .Where(e => e.isActiveAndEnabled && e.IsUnclaimed(save)
                    && Mathf.Abs(e.transform.position.x - game.player.transform.position.x) <= 3.01f
                    && Mathf.Abs(e.transform.position.y - game.player.transform.position.y) <= 3.01f)
                .Select(e => e.transform))
            .OrderBy(t => Mathf.Abs(t.position.x - game.player.transform.position.x)
                + Mathf.Abs(t.position.y - game.player.transform.position.y))
            .ThenBy(t => t.gameObject.name)
            .ToArray();

        if (positions.Length == 0)
        {
            return "附近没有探测到隐藏道具。";
        }

        var nearest = positions[0].position - game.player.transform.position;
        // Rounds the offset to whole tiles. Negative x means west and negative y means south, so
        // (-2, 1) reads as two tiles west and then one north, and (0, 0) gives the at-your-feet
        // text.
        var dx = Mathf.RoundToInt(nearest.x);
        var dy = Mathf.RoundToInt(nearest.y);
        var direction = "";
        if (dx != 0)
        {
            direction = (dx < 0 ? "向西" : "向东") + Mathf.Abs(dx) + "格";
        }
        if (dy != 0)
        {
            direction += (direction.Length > 0 ? "，" : "") + (dy < 0 ? "向南" : "向北") + Mathf.Abs(dy) + "格";
        }
        if (direction.Length == 0)
        {
            direction = "就在脚下";
        }

        // The count covers every candidate in range, not only the nearest one.
        return "发现" + positions.Length + "处隐藏道具。\n最近：" + direction + "。\n到达后按Z调查。";
    }
}
