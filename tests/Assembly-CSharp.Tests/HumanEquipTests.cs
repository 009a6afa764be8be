/*
 * Equips a member through the field menu's 装备 page or from the bag's equipment tab, and checks the
 * panels, the member's ActorStat.equiped slots and the bag. Equipping moves the piece out of the
 * bag, and taking it off appends it back at the end. A weapon of another profession is refused
 * with a notice and nothing changes. From a stack only one piece is worn.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 14: equipping a member (field menu → 装备 → member → slot), or from the bag (道具 → 装备 → 装备); ActorStat.equiped changes.
public class HumanEquipTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without rich-text colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }

    [Fact]
    public void AWeaponPickedForTheFirstHandMovesFromTheBagToTheMember()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("ea_0005", 1));
        // C, Down and Z open 装备; the last Z picks the hero.
        Press(KeyCode.C, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z);
        Assert.True(Active("Canvas/HumanEquipPanel"));
        Assert.Equal("徒手", Text("Canvas/HumanEquipPanel/Main/Center/0/Name"));

        // Z on slot 0 opens the weapon list, where the bag's gun shows in row Equip2. The later
        // Down then Z picks it.
        Press(KeyCode.Z);
        Assert.True(Active("Canvas/HumanEquipWeaponPanel"));
        Assert.Equal("重机枪", Text("Canvas/HumanEquipWeaponPanel/Center/Equip2/Name"));
        Press(KeyCode.DownArrow, KeyCode.Z);
        Game.Wait(0.2f);
        Assert.True(Active("Canvas/HumanEquipPanel"));
        Assert.Equal("ea_0005", save.actors[0].equiped[0].id);
        // The only bag item is now worn, so the bag is empty.
        Assert.Empty(save.items);
        Assert.Equal("重机枪", Text("Canvas/HumanEquipPanel/Main/Center/0/Name"));
    }

    [Fact]
    public void AnotherProfessionsWeaponIsRefusedAndTakingOffPutsTheWeaponBackInTheBag()
    {
        var save = Game.NewGame();
        save.actors[0].equiped[0] = new ItemInstance("ea_0005", 1);
        save.items.Add(new ItemInstance("ea_0001", 1)); // for soldiers only
        // The keys open the hero's slot 0 and pick the second row, the soldier-only weapon.
        Press(KeyCode.C, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z);
        Assert.Equal("猎人不能装备火焰喷射器", Aside());
        // The refusal leaves both the hand and the bag as they were.
        Assert.Equal("ea_0005", save.actors[0].equiped[0].id);
        Assert.Equal(new[] { "ea_0001" }, save.items.Select(i => i.id));

        Press(KeyCode.Z, KeyCode.UpArrow, KeyCode.Z); // close the notice, then 不装备
        Game.Wait(0.2f);
        Assert.Null(save.actors[0].equiped[0]);
        // The taken-off weapon is appended after what the bag already held.
        Assert.Equal(new[] { "ea_0001", "ea_0005" }, save.items.Select(i => i.id));
    }

    [Fact]
    public void ArmorEquippedFromTheBagTakesOneOfAStack()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("ef_0003", 2));
        Press(KeyCode.C, KeyCode.Z, KeyCode.UpArrow, KeyCode.Z); // 道具 → 装备
        Assert.True(Active("Canvas/HumanItemListPanel"));
        // The first Z picks the boots, the second 装备; the next panel chooses the member.
        Press(KeyCode.Z, KeyCode.Z); // the boots → 装备
        Assert.True(Active("Canvas/ItemToFangjuPanel"));
        Press(KeyCode.Z);
        Game.Wait(0.2f);
        Assert.Equal("ef_0003", save.actors[0].equiped[7].id);
        // Slot 7 gets a single boot, and the other one stays in the bag as a stack of 1.
        Assert.Equal(1, save.actors[0].equiped[7].num);
        Assert.Equal(1, save.items.Single().num);
        Assert.True(Active("Canvas/HumanItemListPanel"));
    }
}
