using System;
using System.Reflection;
using System.Text;
using TorsaVia;
using Xunit;

// Job 9 (and job 4's other branch): an online save is serialized (CloudSaveSerializer), gzip+Base64 packed (SaveCodec,
// the zip form the server asked for) and signed (SaveSigner) by CloudSaveManager, then pulled back at the next login
// instead of naming a new hero; the server refuses an archive whose signature it cannot match.
public class CloudSyncTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;

    public CloudSyncTests(GameServerFixture server)
    {
        m_Server = server;
        // Every test logs in against this fixture's server.
        TitleLogin.Point(server);
    }

    /// <summary>
    /// Leaving the session keeps one test's login from carrying into the next.
    /// </summary>
    public void Dispose() { TitleLogin.Leave(); }

    /// <summary>The same account on a fresh install (no local save): the title's login.</summary>
    void LogInElsewhere(string user)
    {
        // Leaving and pointing again drops the local session, as a second install would.
        TitleLogin.Leave();
        TitleLogin.Point(m_Server);
        TitleLogin.OpenTitle();
        TitleLogin.EnsureHotfix();
        TitleLogin.LogIn(user, "abc123");
    }

    [Fact]
    public void AnOnlineSaveIsUploadedAndLoadedInsteadOfANewHeroAtTheNextLogin()
    {
        var save = TitleLogin.NewOnlineHero("hunter_u", "乌拉");
        save.gold = 4321;
        SaveManager.Save();
        // Both flags are waited for: the queue may still be empty before the upload has started,
        // so checking only one could pass too early.
        TitleLogin.Pump(() => !CloudSaveManager.UploadInFlight && !CloudSaveManager.LocalHasUnsyncedChanges);
        Assert.Null(CloudSaveManager.LastUploadError);

        LogInElsewhere("hunter_u");
        TitleLogin.Pump(() => TitleLogin.InTown || TitleLogin.Naming);
        // No naming screen means the uploaded archive was loaded in place of a new hero.
        Assert.False(TitleLogin.Naming);
        var loaded = SaveManager.GetSavePlayer();
        Assert.Equal(4321, loaded.gold);
        Assert.Equal("乌拉", loaded.nameDic["main1"]);
        Assert.Equal(4, loaded.tanks.Count);
        // The loaded save must be tied to the account just logged in.
        Assert.True(SaveManager.SaveBelongsToCurrentAccount());
    }

    // Quitting (NetManager.OnApplicationQuit → AutoSaveController.FlushOnQuit) uploads the last change and waits for the
    // server's answer on the main thread, within its 2500 ms.
    [Fact]
    public void TheQuitFlushUploadsTheLastChangeAndHasItsAnswer()
    {
        var save = TitleLogin.NewOnlineHero("hunter_q", "奎拉");
        Town.PushCloudSave();   // an upload just made holds the autosave back: the quit flush sends the next one
        save.gold = 777;
        TitleLogin.Frames(10);   // the requests already answered are handed on (the quit comes between frames)
        AutoSaveController.FlushOnQuit();
        Assert.False(CloudSaveManager.LocalHasUnsyncedChanges);
        // Op 8 with zip = 0 returns the stored archive unpacked, so its data parses as JSON
        // directly and shows the gold the quit flush sent.
        Assert.Equal(777, (int)Newtonsoft.Json.Linq.JObject.Parse(TitleLogin.Request(NetManager.Instance.Client, 8, new { zip = 0 }).data)["gold"]);
    }

    [Fact]
    public void AnArchiveSignedWithAnotherKeyIsRefusedAndNotKept()
    {
        var save = TitleLogin.NewOnlineHero("hunter_b", "贝拉");
        // The signing key is a private static field, so it is replaced through reflection.
        var key = typeof(SaveSigner).GetField("_key", BindingFlags.NonPublic | BindingFlags.Static);
        key.SetValue(null, Encoding.UTF8.GetBytes("not-the-server-key"));
        try
        {
            save.gold = 99;
            SaveManager.Save();
            TitleLogin.Pump(() => CloudSaveManager.LastUploadError != null);
        }
        finally { key.SetValue(null, null); }
        Assert.Contains("存档签名无效", CloudSaveManager.LastUploadError);
        Assert.False(CloudSaveManager.LocalHasUnsyncedChanges);   // refused, not queued again

        LogInElsewhere("hunter_b");
        TitleLogin.Pump(() => TitleLogin.InTown || TitleLogin.Naming);
        // the refused save was not stored: a new hero again, or the hero as an upload before the key changed left him
        Assert.True(TitleLogin.Naming || SaveManager.GetSavePlayer().gold != 99);
    }

    [Fact]
    public void APackedArchiveThatIsNotBase64OrGzipIsRefusedWithTheReason()
    {
        // Plain JSON fails the first check: it is not Base64.
        Assert.False(SaveCodec.TryDecompress("{\"gold\":1}", out var text, out var detail));
        Assert.Null(text);
        Assert.Equal("不是有效的 Base64", detail);
        // Valid Base64 that wraps plain text fails the second check: it is not gzip.
        Assert.False(SaveCodec.TryDecompress(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"gold\":1}")), out text, out detail));
        Assert.StartsWith("gzip 数据损坏", detail);
        // A string from Compress round-trips to the same text.
        Assert.True(SaveCodec.TryDecompress(SaveCodec.Compress("{\"gold\":1}"), out text, out detail));
        Assert.Equal("{\"gold\":1}", text);
    }
}
