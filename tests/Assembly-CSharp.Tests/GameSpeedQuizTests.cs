using System;
using UnityEngine;
using Xunit;

// Job 57: the speed quiz (Talk加速权限). Four questions with shuffled answers; all right sets the
// PlayerPrefs flag jiasu0 (SaveManager.SetPPValue), after which GameManager.ApplyGameSpeed allows the third speed
// (2×) and the quiz master stays away; any wrong answer leaves the speed locked.
public class GameSpeedQuizTests : IDisposable
{
    /// <summary>
    /// Reset the time scale, so a 2× speed set here does not carry into other tests.
    /// </summary>
    public void Dispose() { Time.timeScale = 1f; }

    static void Answer(params string[] answers)
    {
        Town.TalkTo("Quiz");
        Town.Choose("好的");
        foreach (var answer in answers) Town.Choose(answer);
        Town.Next("回答完毕");
    }

    [Fact]
    public void AllRightUnlocksTheDoubleSpeed()
    {
        Game.NewGame();
        GameManager.ApplyGameSpeed(2);
        // Before the quiz, asking for the third speed leaves the game at 1×.
        Assert.Equal(1f, Time.timeScale);

        Answer("完全免费", "AUTHORX", "PAINTERZ", "ARTISTQ");
        Town.Next("全部答对了");
        Town.Next("有缘再见了");

        Assert.Equal(1, SaveManager.GetPPValue("jiasu0"));
        Assert.Null(GameObject.Find("Quiz"));
        GameManager.ApplyGameSpeed(2);
        Assert.Equal(2f, Time.timeScale);
    }

    [Fact]
    public void OneWrongAnswerKeepsTheSpeedLocked()
    {
        Game.NewGame();
        // The second answer differs from the right one by two swapped letters.
        Answer("完全免费", "AUTHROX", "PAINTERZ", "ARTISTQ");
        Town.Next("差一点就全对了");
        Assert.Equal(0, SaveManager.GetPPValue("jiasu0"));
        Assert.True(GameObject.Find("Quiz").activeInHierarchy);
    }
}
