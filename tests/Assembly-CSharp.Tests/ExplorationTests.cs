using System.Linq;
using UnityEngine;
using Xunit;

// Part D of the player's jobs (world and exploration), through the first map 主角家 and the clinic 拉多明奇: the hero
// walks with the arrow keys, interacts with Z (A) and reads what the panels show.

// Job 24: walking onto an exit changes the map and puts the hero on the exit's landing point; the save records the map
// and cell; a map that can't be had keeps the player where he is.
public class MapTravelTests
{
    [Fact]
    public void WalkingOntoTheExitTakesThePlayerToTheClinicAndTheSaveRemembersIt()
    {
        var save = Game.NewGame();
        Walker.Walk(KeyCode.DownArrow, 5);
        Assert.Equal("主角家", Walker.Map);
        Walker.Walk(KeyCode.LeftArrow, 1);
        Game.Until(() => Walker.Map == "拉多明奇" && Walker.Player.MoveableNow, 5);
        Assert.Equal(new Vector2(1.5f, -4.5f), (Vector2)Walker.Player.transform.position);

        // what a save records (PositionSync, run by every online save): the map and the hero's cell
        PositionSync.Apply(save);
        Assert.Equal(("拉多明奇", 1.5f, -4.5f), (save.locId, save.locX, save.locY));

        // and back through the clinic's exit to the house door
        Walker.Walk(KeyCode.DownArrow, 1);
        Game.Until(() => Walker.Map == "主角家" && Walker.Player.MoveableNow, 5);
        Assert.Equal(new Vector2(-4.5f, -3.5f), (Vector2)Walker.Player.transform.position);
    }

    [Fact]
    public void ATeleportToAMapThatIsNotThereLeavesThePlayerOnHisMapAndFreeToWalk()
    {
        Game.NewGame();
        var gm = GameManager.GetInstance();
        var before = Walker.Player.transform.position;
        gm.OnTP("没有这张图", "Door");
        Game.Wait(2);
        Assert.Equal("主角家", Walker.Map);
        Assert.Equal(before, Walker.Player.transform.position);
        Walker.Walk(KeyCode.DownArrow, 1);
        Assert.Equal(before + Vector3.down, Walker.Player.transform.position);
    }
}

// Job 26: A in front of an NPC starts its talk; the sister at home offers a rest and lets the hero go when he declines.
public class NpcTalkTests
{
    [Fact]
    public void TheSisterGreetsTheHeroByNameAndOffersARest()
    {
        var save = Game.NewGame("阿尔");
        int rests = save.restTimes;
        Walker.Walk(KeyCode.RightArrow, 2);
        Walker.Face(KeyCode.UpArrow);
        Game.Key(KeyCode.Z, 120);

        Assert.True(GameManager.GetInstance().isPause);
        Assert.Contains("姐姐", Walker.Shown());
        Assert.Contains(Walker.Shown(), t => t.StartsWith("阿尔回来啦！"));
        Assert.Contains("好的！", Walker.Shown());
        Assert.Contains("不用！", Walker.Shown());

        // B picks the last choice, 不用！
        Game.Key(KeyCode.X, 30);
        Assert.DoesNotContain("好的！", Walker.Shown());
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Equal(rests, save.restTimes);
        Assert.Null(TalkBase.Current);
    }
}

// Job 27: chests give their content once (an eventDic flag); equipment needs the server's op 61, so offline the chest
// says so and stays closed for a later try.
public class LootTests
{
    [Fact]
    public void AGoldChestPaysOnceAndRemembersItWasOpened()
    {
        var save = Game.NewGame();
        save.gold = 0;
        Walker.Walk(KeyCode.UpArrow, 2);
        Walker.Walk(KeyCode.LeftArrow, 2);
        Walker.Face(KeyCode.LeftArrow);
        Game.Key(KeyCode.Z, 90);
        Assert.Contains(Walker.Shown(), t => t.Contains("找到了100G"));
        Assert.Equal(100, save.gold);
        Assert.Equal(1, save.GetEventStat("主角家-Chest"));
        Game.Key(KeyCode.Z, 30);
        Assert.False(GameManager.GetInstance().isPause);

        Game.Key(KeyCode.Z, 60);
        Assert.Equal(100, save.gold);
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void OfflineAnEquipmentChestCannotBeEmptiedAndStaysClosed()
    {
        var save = Game.NewGame();
        int items = save.items.Count;
        Walker.Walk(KeyCode.UpArrow, 1);
        Walker.Walk(KeyCode.LeftArrow, 2);
        Walker.Face(KeyCode.LeftArrow);
        Game.Key(KeyCode.Z, 120);
        Assert.Contains(Walker.Shown(), t => t.Contains("网络异常，未能取得装备"));
        Game.Key(KeyCode.X, 30);
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Equal(0, save.GetEventStat("主角家-WeaponChest"));
        Assert.Equal(items, save.items.Count);
    }
}

file static class Walker
{
    internal static PlayerContorlNew Player => GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
    internal static string Map => GameManager.GetInstance().activeGameSceneId;

    /// <summary>Holds an arrow key until the hero starts one step, then lets him arrive; n times.</summary>
    internal static void Walk(KeyCode key, int n)
    {
        Game.Until(() => Player.MoveableNow && !GameManager.GetInstance().isPause, 5);
        for (int i = 0; i < n; i++)
        {
            var before = Player.targetPosition;
            InputDevice.HoldKey(key, true);
            for (int f = 0; f < 60 && Player.targetPosition == before; f++) Game.Frames(1);
            InputDevice.HoldKey(key, false);
            Game.Frames(20);
        }
    }

    /// <summary>Turns the hero towards something he can't walk into.</summary>
    internal static void Face(KeyCode key)
    {
        InputDevice.HoldKey(key, true);
        Game.Frames(3);
        InputDevice.HoldKey(key, false);
        Game.Frames(3);
    }

    internal static System.Collections.Generic.List<string> Shown() => Game.Texts("Canvas");
}
