using System.IO;
using UnityEngine;
using Xunit;

// Job 8: saving progress with the camping tent (tt_0003) from the tank's cargo (menu → 道具 → the tank → 使用):
// outside a town the party rests and the save is written with where they are; inside a town it is refused.
public class SaveProgressTests
{
    static string SaveFile => Path.Combine(Application.dataPath, "Data.save");

    static SavePlayer NewGameWithTent()
    {
        var save = Game.NewGame();
        save.tanks[0].items.Add(new ItemInstance("tt_0003", 1));
        // Without a tank the RightArrow step would not reach the cargo that holds the tent.
        save.actors[0].tankId = save.tanks[0].id;   // the hero rides the first tank
        return save;
    }

    static void UseTent()
    {
        TitleLogin.OnMainThread();
        Game.Key(KeyCode.C);            // field menu, on 道具
        Game.Key(KeyCode.Z);            // the bag, on the hero's items
        Game.Key(KeyCode.RightArrow);   // the hero's tank
        Game.Key(KeyCode.Z);            // its cargo, on the tent
        Game.Key(KeyCode.Z);            // the item menu, on 使用
        Game.Key(KeyCode.Z);
    }

    [Fact]
    public void CampingOutsideATownRestsThePartyAndWritesTheSave()
    {
        var save = NewGameWithTent();
        // An empty townId counts as outside a town.
        GameManager.GetInstance().gameSceneRoot.transform.GetChild(0).GetComponent<GameSceneControl>().townId = "";   // out of town
        save.actors[0].hp = 1;
        // The file must be absent first, so the wait below proves this camp wrote it.
        Assert.False(File.Exists(SaveFile));

        UseTent();
        Game.Key(KeyCode.UpArrow);      // 是
        Game.Key(KeyCode.Z);
        Game.Until(() => File.Exists(SaveFile) && !GameManager.GetInstance().isPause, 10);

        // Reloads slot 0 so the checks read the written save and not the live state.
        SaveManager.Load(0);
        var saved = SaveManager.GetSavePlayer();
        Assert.Equal(1, saved.restTimes);
        Assert.Equal(saved.actors[0].GetHpMax(), saved.actors[0].hp);
        Assert.Empty(saved.tanks[0].items.FindAll(i => i.id == "tt_0003"));
        Assert.Equal("主角家", saved.locId);
    }

    [Fact]
    public void CampingInATownIsRefusedAndKeepsTheTent()
    {
        // A new game starts in a town, so the tent is refused.
        var save = NewGameWithTent();
        UseTent();
        Game.Wait(2);
        Assert.Contains("只能在大地图使用", string.Concat(Game.Texts("Canvas/AsidePanel")));
        Game.Key(KeyCode.Z);
        // Dismissing the message must also lift the pause.
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Single(save.tanks[0].items.FindAll(i => i.id == "tt_0003"));
        Assert.False(File.Exists(SaveFile));
    }
}
