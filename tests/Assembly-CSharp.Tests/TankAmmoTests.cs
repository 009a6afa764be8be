/*
 * Drives the field menu with simulated key presses against a fresh game and checks the tank ammo
 * screen by reading UI Text at scene paths. Each test edits the save (gun holes, special shells,
 * names, towed tank) before opening the menu, so the panel is built from that state.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 18: checking a tank's ammo (field menu → 炮弹): the guns' rounds and the special shells loaded against the tank's room.
public class TankAmmoTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    /// <summary>
    /// Unlike Active, this uses the found object directly, so the path must exist when it is
    /// called.
    /// </summary>
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    /// <summary>
    /// Waits a second for an aside message to show, then returns its text, or null when the aside
    /// panel isn't up.
    /// </summary>
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }

    /// <summary>
    /// Key order matters: C opens the field menu, and the arrows move the cursor to the ammo entry
    /// before Z confirms.
    /// </summary>
    static void OpenAmmo() { Press(KeyCode.C, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z); } // the tank list

    [Fact]
    public void TheAmmoScreenShowsEachGunsRoundsAndTheShellsLoaded()
    {
        var save = Game.NewGame();
        var tank = save.GetTankStatById("tank_jipu");
        // A cannon holding 20 rounds in the first hole, read back below as 20/24.
        tank.holes[0] = new ItemInstance("ta_0008", 1) { ammoNum = 20 };
        // Five special shells, which the centre readout shows as 5 of 6.
        tank.ammos.Add(new ItemInstance("am_0002", 5));
        save.actors[0].tankId = tank.id;
        save.nameDic[tank.id] = "红狼号";

        OpenAmmo();
        Press(KeyCode.Z);
        Assert.True(Active("Canvas/TankAmmoPanel"));
        Assert.Equal("红狼号", Text("Canvas/TankAmmoPanel/Main/Top/TankName"));
        Assert.Equal("120加农炮", Text("Canvas/TankAmmoPanel/Main/Top/Weapon/0/Title"));
        Assert.Equal("20/24", Text("Canvas/TankAmmoPanel/Main/Top/Weapon/0/Value1"));
        Assert.Equal("", Text("Canvas/TankAmmoPanel/Main/Top/Weapon/1/Title")); // the empty second-gun hole
        // Only two gun slots are used for this tank, so the third is inactive.
        Assert.False(Active("Canvas/TankAmmoPanel/Main/Top/Weapon/2"));
        Assert.Equal("火箭弹", Text("Canvas/TankAmmoPanel/Main/List/0/Name"));
        Assert.Equal("5/6", Text("Canvas/TankAmmoPanel/Main/Center/Value"));

        // The first X closes the ammo screen and the second closes the tank list, leaving the
        // field menu open.
        Press(KeyCode.X, KeyCode.X);
        Assert.True(Active("Canvas/MenuPanel"));
        Assert.False(Active("Canvas/MenuPanel/AmmoPanel"));
    }

    [Fact]
    public void WithoutATankThereIsNoAmmoToSeeButATowedTankIsShown()
    {
        var save = Game.NewGame();
        OpenAmmo();
        Assert.Equal("没有战车", Aside());
        Assert.False(Active("Canvas/TankAmmoPanel"));

        // Z clears the message, and only then is the towed tank set, so the list opened by the
        // next Z is built with it.
        Press(KeyCode.Z);
        save.qianyinTankId = "tank_wenshi";
        save.nameDic["tank_wenshi"] = "文氏号";
        Press(KeyCode.Z);
        Assert.Equal("文氏号", Text("Canvas/MenuPanel/AmmoPanel/00/Text"));
        Press(KeyCode.Z);
        Assert.True(Active("Canvas/TankAmmoPanel"));
        Assert.Equal("文氏号", Text("Canvas/TankAmmoPanel/Main/Top/TankName"));
    }
}
