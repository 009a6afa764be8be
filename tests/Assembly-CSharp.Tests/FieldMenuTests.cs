using UnityEngine;
using Xunit;

// Job 11: the field menu (the X button, key C) pauses the game and shows the party's gold and where they are.
public class FieldMenuTests
{
    [Fact]
    public void TheFieldMenuShowsGoldAndLocation()
    {
        var save = Game.NewGame();
        // Set after NewGame returns, so the menu shows the gold of the live save and not the
        // starting amount.
        save.gold = 1234;
        Game.Key(KeyCode.C);
        Assert.True(GameManager.GetInstance().isPause);
        var top = Game.Texts("Canvas/MenuPanel/Top");
        Assert.Contains("1234", top);
        Assert.Contains("拉多", top);
    }
}
