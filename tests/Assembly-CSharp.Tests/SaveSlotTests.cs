/*
 * Exercises the title screen's save panel against real save files. OpenSavePanel reloads the title
 * scene and waits for its fresh LoginPanel, then sets canPressKey and presses a key to bring up
 * the panel. Slots reads the three slot labels. Each test first calls TitleLogin.OnMainThread,
 * starts a game and saves it to slot index 0. It then steers the bottom menu with the arrows, Z to
 * confirm and X to back out, and checks files with Slot and loaded data with
 * SaveManager.GetSavePlayer.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 7: the offline save slots (SavePanel over SaveManager's Data.save / Data1.save / Data2.save). The title opens the
// panel on a key press once TitleManager.canPressKey is set, which nothing in the game does (JOBS.md): the tests set it
// where the title animation ends. Bottom menu: 00 new, 01 continue, 10 delete, 11 copy; the cursor starts on continue.
public class SaveSlotTests
{
    /// <summary>
    /// Index 0 maps to Data.save and index 1 to Data1.save. The panel labels these 1 and 2, so
    /// label 2 is index 1.
    /// </summary>
    static string Slot(int i) { return Path.Combine(Application.dataPath, i == 0 ? "Data.save" : "Data" + i + ".save"); }

    static bool AtTitle => TitleManager.GetInstance() != null && GameManager.GetInstance() == null;

    static void OpenSavePanel()
    {
        // The panel from before the reload is kept so that the wait cannot succeed on it while
        // LoadScene has not yet replaced the scene.
        var old = Object.FindObjectOfType<LoginPanel>();
        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Title);
        Game.Until(() => { var p = Object.FindObjectOfType<LoginPanel>(); return p != null && p != old && p.isActiveAndEnabled; }, 60);
        TitleManager.GetInstance().canPressKey = true;
        Game.Key(KeyCode.Q);    // any key
        Assert.NotNull(Game.Find("Canvas/SavePanel"));
    }

    static string[] Slots()
    {
        // Each label joins every text under the slot with spaces, so an empty slot reads like "2.
        // LV:".
        return Enumerable.Range(0, 3).Select(i => string.Join(" ", Game.Texts("Canvas/SavePanel/TopMenu/" + i))).ToArray();
    }

    static string Title => Game.Texts("Canvas/SavePanel/Title")[0];

    [Fact]
    public void TheSavePanelCopiesDeletesAndContinuesASlot()
    {
        TitleLogin.OnMainThread();
        var save = Game.NewGame();
        save.gold = 4321;
        SaveManager.Save();
        OpenSavePanel();
        // Only slot index 0 has been saved so far.
        Assert.Equal(new[] { "1.阿尔 LV:1", "2. LV:", "3. LV:" }, Slots());

        Game.Key(KeyCode.RightArrow);   // copy
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.Z);            // slot 1 → the first empty slot
        Assert.True(File.Exists(Slot(1)));
        Assert.Equal("2.阿尔 LV:1", Slots()[1]);

        Game.Key(KeyCode.X);
        Game.Key(KeyCode.DownArrow);    // delete
        Game.Key(KeyCode.Z);
        // Delete targets the copy under label 2, and the original at index 0 must survive.
        Game.Key(KeyCode.DownArrow);    // slot 2
        Game.Key(KeyCode.Z);
        Assert.False(File.Exists(Slot(1)));
        Assert.True(File.Exists(Slot(0)));
        Assert.Equal("2. LV:", Slots()[1]);

        Game.Key(KeyCode.X);
        // From delete (10), Up then Left reach continue (01).
        Game.Key(KeyCode.UpArrow);
        Game.Key(KeyCode.LeftArrow);    // continue
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.Z);            // slot 1
        Game.Until(() => GameManager.GetInstance() != null && GameManager.GetInstance().player != null, 10);
        Assert.Equal(4321, SaveManager.GetSavePlayer().gold);
        Assert.Equal("阿尔", SaveManager.GetSavePlayer().nameDic["main1"]);
    }

    [Fact]
    public void ANewGameFromThePanelTakesTheFirstEmptySlot()
    {
        TitleLogin.OnMainThread();
        var first = Game.NewGame();
        first.gold = 4321;
        SaveManager.Save();
        OpenSavePanel();

        Game.Key(KeyCode.DownArrow);    // new
        Game.Key(KeyCode.Z);
        Program.Type("Canvas/GetnamePanel/InputField", "巴特");
        Program.Click("Canvas/GetnamePanel/Yes");
        Game.Until(() => GameManager.GetInstance() != null && GameManager.GetInstance().player != null, 10);
        Game.Frames(10);
        // Saves the newly started game, which went to index 1 because index 0 was taken.
        SaveManager.Save();

        Assert.True(File.Exists(Slot(1)));
        SaveManager.Load(0);
        Assert.Equal(4321, SaveManager.GetSavePlayer().gold);
        SaveManager.Load(1);
        Assert.Equal("巴特", SaveManager.GetSavePlayer().nameDic["main1"]);
    }

    [Fact]
    public void ASaveOfAnotherVersionIsNotContinued()
    {
        TitleLogin.OnMainThread();
        var save = Game.NewGame();
        // One below the accepted limit, so the panel must refuse to continue it.
        save.saveVersion = ConstantSet.SAVE_VERSION_LIMIT - 1;
        SaveManager.Save();
        OpenSavePanel();

        Game.Key(KeyCode.Z);            // continue
        Game.Key(KeyCode.Z);            // slot 1
        Assert.Equal("存档不兼容", Title);
        // After the refusal the game goes back to the title and its heading returns.
        Game.Wait(2);
        Assert.True(AtTitle);
        Assert.Equal("重装机兵：沉默", Title);
    }

    [Fact]
    public void EachSlotShowsItsOwnHerosName()
    {
        TitleLogin.OnMainThread();
        Game.NewGame("阿尔");
        SaveManager.Save();
        SaveManager.Copy(0, 1);         // slot 2 keeps 阿尔
        SaveManager.GetSavePlayer().nameDic["main1"] = "巴特";
        SaveManager.Save();             // slot 1, the one loaded, is renamed 巴特
        OpenSavePanel();
        Assert.Equal(new[] { "1.巴特 LV:1", "2.阿尔 LV:1", "3. LV:" }, Slots());
    }
}
