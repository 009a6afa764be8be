using System.Linq;
using UnityEngine;
using Xunit;

// Job 10: the 节点 computer (Event_StartComputer, an A-key event on the map) asks whether to start from its preset
// checkpoint; 是 replaces the party, level, tanks' parking place, bounties and towns with the preset (flag 1: the sand
// monster node), 不是 leaves the save alone.
public class StartComputerTests
{
    static SavePlayer NewGameFacingAComputer(int flag)
    {
        TitleLogin.OnMainThread();
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        Vector3 face;
        // The computer is placed on the tile the player faces; an unknown direction counts as
        // down.
        switch (gm.player.GetComponent<PlayerContorlNew>().directionRecord)
        {
            case "Up": face = Vector3.up; break;
            case "Left": face = Vector3.left; break;
            case "Right": face = Vector3.right; break;
            default: face = Vector3.down; break;
        }
        var computer = new GameObject("StartComputer");
        computer.layer = 12;   // map events that A triggers
        // It is parented under the current map, the scene root's first child.
        computer.transform.SetParent(gm.gameSceneRoot.transform.GetChild(0), false);
        computer.transform.position = gm.player.transform.position + face;
        computer.AddComponent<BoxCollider2D>();
        computer.AddComponent<Event_StartComputer>().flag = flag;
        Game.Wait(1);
        return save;
    }

    static void Ask()
    {
        Game.Key(KeyCode.Z);                        // A on the computer
        Game.Wait(2);
        // With flag 1, the question names the sand monster node.
        Assert.Contains("沙怪节点", string.Concat(Game.Texts("Canvas/AsidePanel")));
    }

    [Fact]
    public void TheSandMonsterNodeReplacesThePartyAndPaysItsBountyOnlyWhenConfirmed()
    {
        var save = NewGameFacingAComputer(1);
        int gold = save.gold;

        Ask();
        Game.Key(KeyCode.X);                        // B: 不是
        Assert.False(GameManager.GetInstance().isPause);
        // A level of 1 and no maindog1 show that 不是 left the party untouched.
        Assert.Equal(1, save.actors[0].level);
        Assert.DoesNotContain(save.actors, a => a.id == "maindog1");

        Ask();
        Game.Key(KeyCode.UpArrow);                  // the cursor starts on 不是
        Game.Key(KeyCode.Z);                        // 是
        Game.Key(KeyCode.X);                        // (B closes the question if that same A press asked it again)
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Equal(5, save.actors[0].level);
        Assert.Equal(5, save.actors.Single(a => a.id == "maindog1").level);
        Assert.Equal("波奇", save.nameDic["maindog1"]);
        Assert.True(save.IsFinishWanted("Wanted_0001"));
        // The bounty for Wanted_0001 is added to the gold once, together with marking it finished.
        Assert.Equal(gold + DataUtil.wantedConfigDic["Wanted_0001"].gold, save.gold);
        Assert.Equal("BaduoPark", save.tanks[0].locId);
        Assert.Contains("baduo", save.arrivedTownIdList);
    }

    [Fact]
    public void ABountyAlreadyCollectedIsNotPaidAgain()
    {
        var save = NewGameFacingAComputer(1);
        int bounty = DataUtil.wantedConfigDic["Wanted_0001"].gold;
        int gold = save.gold;
        for (int i = 0; i < 2; i++)
        {
            Ask();
            Game.Key(KeyCode.UpArrow);
            Game.Key(KeyCode.Z);                    // 是
            Game.Key(KeyCode.X);
        }
        // Confirming twice pays the bounty only once, because Wanted_0001 is already finished the
        // second time.
        Assert.Equal(gold + bounty, save.gold);
    }
}
