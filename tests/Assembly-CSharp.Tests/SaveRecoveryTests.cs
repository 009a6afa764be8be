using System;
using System.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 5: the login form's 「存档恢复」 button (SaveRecoveryPanel): without a local online save the player claims the
// account back by name (op 111); with one, the save is submitted (op 110) and becomes the cloud archive; the request's
// state is asked with op 112. The server approves at once a request from the device the account was made on.
public class SaveRecoveryTests : IClassFixture<GameServerFixture>, IDisposable
{
    const string Panel = TitleLogin.Form + "/SaveRecoveryPanel";
    readonly GameServerFixture m_Server;

    public SaveRecoveryTests(GameServerFixture server)
    {
        m_Server = server;
        TitleLogin.Point(server);
    }

    public void Dispose() { TitleLogin.Leave(); }

    static string Info => Program.Find(Panel + "/Info").GetComponent<Text>().text;

    static void Fill(string field, string text) { TitleLogin.OnMainThread(); Program.Type(Panel + "/" + field, text); }

    static void Press(string button, string waitFor)
    {
        TitleLogin.ClickAt(Panel + "/" + button);
        TitleLogin.Pump(() => Info.Contains(waitFor));
    }

    static void OpenRecovery()
    {
        TitleLogin.OpenTitle();
        TitleLogin.Click("SaveRecoveryBtn");
        Assert.NotNull(Program.Find(Panel));
    }

    [Fact]
    public void WithoutALocalSaveTheAccountIsClaimedBackByNameWithANewPassword()
    {
        // made on this device, named 卡尔 in the game, then the password is forgotten
        var c = TitleLogin.Connect(m_Server);
        // Registered with this device's own id, so the server approves the later claim from this
        // device at once.
        Assert.Equal(0, TitleLogin.Request(c, 1, new RegisterReq { username = "hunter_c", password = "abc123", deviceId = SystemInfo.deviceUniqueIdentifier }).code);
        c.ForceClose();
        c = TitleLogin.EnterZone(m_Server, "hunter_c");
        Assert.Equal(0, TitleLogin.Request(c, 11, new SetDisplayNameReq { name = "卡尔" }).code);
        c.ForceClose();

        OpenRecovery();
        Assert.Contains("本机没有联机存档", Info);
        // A username nobody has is tried first; the claim is refused with 账号不存在 before the real
        // name is used.
        Fill("Username", "nobody_x");
        Fill("DisplayName", "卡尔");
        Fill("Password", "new123");
        Fill("Contact", "qq 10000");
        Press("Claim", "未通过");
        Assert.Contains("账号不存在", Info);

        // The display name and contact typed above stay in their fields; only the username and
        // password are typed again.
        Fill("Username", "hunter_c");
        Fill("Password", "new123");
        Press("Claim", "账号已找回，新密码已生效");
        // Waits until the status line names the account, then checks that the request reads 已通过.
        Press("Status", "hunter_c");
        Assert.Contains("已通过", Info);

        TitleLogin.ClickAt(Panel + "/Close");
        TitleLogin.EnsureHotfix();
        // Logging in with new123 shows that the approved claim changed the password.
        TitleLogin.LogIn("hunter_c", "new123");
        TitleLogin.Pump(() => TitleLogin.Naming);
        Assert.Equal("hunter_c", NetSession.Username);
    }

    [Fact]
    public void ALocalOnlineSaveIsSubmittedAndComesBackAsTheCloudSave()
    {
        var save = TitleLogin.NewOnlineHero("hunter_s", "萨拉");
        long account = NetSession.AccountId;
        // the connection is lost; the game keeps its progress in the local online save only
        NetManager.Instance.Client.ForceClose();
        // The gold changes only after the connection is lost, so 777 exists only in the local
        // online save. Seeing it again after logging in proves the submitted save became the cloud
        // archive.
        save.gold = 777;
        SaveManager.Save();
        // the game is started again
        NetSession.Reset();
        SaveManager.OnlineMode = false;

        OpenRecovery();
        // The panel reads the local online save, showing its account id, hero name and gold.
        Assert.Contains("账号 #" + account, Info);
        Assert.Contains("萨拉", Info);
        Assert.Contains("金币 777", Info);
        Fill("Username", "hunter_s");
        Fill("Password", "new456");
        Fill("Contact", "qq 20000");
        Press("Submit", "存档已恢复，新密码已生效");

        TitleLogin.ClickAt(Panel + "/Close");
        TitleLogin.EnsureHotfix();
        TitleLogin.LogIn("hunter_s", "new456");
        TitleLogin.Pump(() => TitleLogin.InTown);
        Assert.Equal(777, SaveManager.GetSavePlayer().gold);
        Assert.Equal("萨拉", SaveManager.GetSavePlayer().nameDic["main1"]);
    }
}
