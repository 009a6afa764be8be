/*
 * Builds an account-recovery screen at runtime on the login UI. Open creates one shared panel on
 * first use from the login button and input-field templates, then re-scans local online saves each
 * time the panel is shown. The selected save drives both the info text and the submit request, and
 * the next-save button cycles through saves in file-name order. All three request buttons go
 * through Send, which owns the busy flag that every handler and Close check, so only one request
 * runs at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TorsaVia;

/// <summary>
/// 登录界面「存档恢复」：账号登不上（忘记密码等）时向服务器申请找回。
/// - 本机有联机存档（persistentDataPath/DataOnline_&lt;账号id&gt;.save）：带上存档内容作凭证提交（op 110）；
/// - 本机没有存档：按账号名 + 角色名申诉（op 111）；
/// - 查询进度（op 112）：按本机存档的账号 id 和填写/记住的账号名查询。
/// 登录 Prefab 里没有这块界面，第一次打开时在 loginRoot 下搭出来：按钮克隆登录按钮，输入框克隆登录界面的输入框。
/// 服务器要知道的字段约定见 /tmp/team/PROTOCOL.md（ui）：saveHash = saveJson 的 UTF-8 SHA-256 小写十六进制；
/// 111 的回包沿用 SaveRecoverySubmitResult；112 的 status/note 原样显示。
/// </summary>
public class SaveRecoveryPanel : MonoBehaviour
{
    /// <summary>
    /// Remembered login name: it prefills the account field and is added to status queries.
    /// </summary>
    private const string PPKeyUsername = "login_username";

    /// <summary>
    /// One panel per process, reused by later Open calls; Unity's overloaded null check makes a
    /// destroyed panel rebuild on the next Open.
    /// </summary>
    private static SaveRecoveryPanel instance;

    private InputField usernameInput;
    private InputField displayNameInput;
    private InputField passwordInput;
    private InputField contactInput;
    private InputField noteInput;
    private Text infoText;

    /// <summary>
    /// Paths of DataOnline_*.save files sorted by name. saveIndex points into this list, and
    /// selectedSave holds the parsed entry, or null when there is none or it cannot be read.
    /// </summary>
    private readonly List<string> saveFiles = new List<string>();
    private int saveIndex;
    private SavePlayer selectedSave;
    /// <summary>
    /// True while a request is in flight; only Send sets and clears it.
    /// </summary>
    private bool busy;

    /// <summary>打开（第一次在 parent 下搭界面，按钮样式取自 template）。</summary>
    public static void Open(Transform parent, Button template)
    {
        if (parent == null || template == null) return;
        if (instance == null)
        {
            // Any InputField under the parent, including inactive ones, serves as the field
            // template; without one the panel cannot be built.
            InputField fieldTemplate = parent.GetComponentInChildren<InputField>(true);
            if (fieldTemplate == null)
            {
                Debug.LogWarning("[SaveRecovery] 登录界面没有输入框可作模板，无法打开存档恢复");
                return;
            }
            instance = Build(parent, template, fieldTemplate);
        }
        // Made the last sibling so it draws over the rest of the login UI.
        instance.transform.SetAsLastSibling();
        instance.gameObject.SetActive(true);
        // Re-scans saves on every open, so files added since the last open appear.
        instance.Refresh();
    }

    private static SaveRecoveryPanel Build(Transform parent, Button template, InputField fieldTemplate)
    {
        GameObject root = new GameObject("SaveRecoveryPanel", typeof(RectTransform), typeof(Image));
        root.transform.SetParent(parent, false);
        RectTransform rt = root.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        // Full-screen, nearly opaque backdrop stretched over the parent.
        root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.92f);
        SaveRecoveryPanel panel = root.AddComponent<SaveRecoveryPanel>();

        Text style = template.GetComponentInChildren<Text>(true);
        Label(root.transform, style, "Title", "存档恢复", new Vector2(0f, -60f), new Vector2(900f, 70f));
        panel.infoText = Label(root.transform, style, "Info", "", new Vector2(0f, -190f), new Vector2(1400f, 180f));
        // Info font is two thirds of the template size with a floor of 20, or 24 without a
        // template; for example, 36 gives 24.
        panel.infoText.fontSize = Mathf.Max(20, style != null ? style.fontSize * 2 / 3 : 24);

        string[] names = { "Username", "DisplayName", "Password", "Contact", "Note" };
        string[] captions = { "账号", "角色名", "新密码", "联系方式", "备注" };
        InputField[] fields = new InputField[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Rows start 320 units below the top edge and are 90 apart: -320, -410, -500, -590 and
            // -680.
            float y = -320f - i * 90f;
            Label(root.transform, style, names[i] + "Label", captions[i], new Vector2(-420f, y), new Vector2(260f, 70f));
            GameObject field = Instantiate(fieldTemplate.gameObject, root.transform);
            field.name = names[i];
            RectTransform frt = field.GetComponent<RectTransform>();
            frt.anchorMin = frt.anchorMax = new Vector2(0.5f, 1f);
            frt.pivot = new Vector2(0.5f, 0.5f);
            frt.anchoredPosition = new Vector2(120f, y);
            fields[i] = field.GetComponent<InputField>();
            // Clones start empty, dropping whatever text the template held.
            fields[i].text = "";
        }
        panel.usernameInput = fields[0];
        panel.displayNameInput = fields[1];
        panel.passwordInput = fields[2];
        panel.contactInput = fields[3];
        panel.noteInput = fields[4];

        string[] buttons = { "Submit", "Claim", "Status", "NextSave", "Close" };
        string[] texts = { "提交存档", "无存档申诉", "查询进度", "换个存档", "返回" };
        // Indices line up with buttons and texts, so all three arrays must keep the same order.
        UnityEngine.Events.UnityAction[] actions = { panel.OnSubmitClick, panel.OnClaimClick, panel.OnStatusClick, panel.OnNextSaveClick, panel.Close };
        for (int i = 0; i < buttons.Length; i++)
        {
            GameObject btn = Instantiate(template.gameObject, root.transform);
            btn.name = buttons[i];
            RectTransform brt = btn.GetComponent<RectTransform>();
            brt.anchorMin = brt.anchorMax = new Vector2(0.5f, 0f);
            brt.pivot = new Vector2(0.5f, 0.5f);
            // Five buttons centred 300 apart, x from -600 to 600, 90 units above the bottom edge.
            brt.anchoredPosition = new Vector2((i - 2) * 300f, 90f);
            Text t = btn.GetComponentInChildren<Text>(true);
            if (t != null) t.text = texts[i];
            Button b = btn.GetComponent<Button>();
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(actions[i]);
        }
        return panel;
    }

    private static Text Label(Transform parent, Text style, string name, string content, Vector2 pos, Vector2 size)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        Text text = go.GetComponent<Text>();
        if (style != null)
        {
            text.font = style.font;
            text.fontSize = style.fontSize;
            text.color = style.color;
        }
        text.alignment = TextAnchor.MiddleCenter;
        text.text = content;
        return text;
    }

    public void Close()
    {
        // Close is refused while a request runs, and the new password is cleared on every close.
        if (busy) return;
        passwordInput.text = "";
        gameObject.SetActive(false);
    }

    // ---------- 本机存档 ----------

    private void Refresh()
    {
        saveFiles.Clear();
        // A failure to list the directory is logged and treated as having no saves.
        try
        {
            if (Directory.Exists(Application.persistentDataPath))
                saveFiles.AddRange(Directory.GetFiles(Application.persistentDataPath, "DataOnline_*.save").OrderBy(f => f));
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[SaveRecovery] 读取存档目录失败：" + e.Message);
        }
        // The account field is filled from the remembered login only when the user has not typed
        // one.
        if (string.IsNullOrEmpty(usernameInput.text))
            usernameInput.text = PlayerPrefs.GetString(PPKeyUsername, "");
        SelectSave(0);
    }

    private static long AccountOf(string path)
    {
        string name = Path.GetFileNameWithoutExtension(path);
        long id;
        // Parses the id from DataOnline_<id>: DataOnline_42.save gives 42, and a non-numeric
        // suffix gives 0, which status queries drop.
        return long.TryParse(name.Substring("DataOnline_".Length), out id) ? id : 0;
    }

    private void SelectSave(int index)
    {
        selectedSave = null;
        saveIndex = 0;
        if (saveFiles.Count == 0)
        {
            ShowInfo("本机没有联机存档。\n可填写账号、角色名、新密码和联系方式点【无存档申诉】，审核后按联系方式通知。");
            return;
        }
        // Wraps in both directions: with 3 files, index 3 gives 0 and index -1 gives 2.
        saveIndex = ((index % saveFiles.Count) + saveFiles.Count) % saveFiles.Count;
        string path = saveFiles[saveIndex];
        try
        {
            // Read errors are logged and leave selectedSave null, which blocks Submit.
            selectedSave = SaveManager.ReadOnlineSaveFile(path);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[SaveRecovery] 存档读取失败 " + path + "：" + e.Message);
        }
        if (selectedSave == null)
        {
            ShowInfo("存档 " + Path.GetFileName(path) + " 读取失败（" + (saveIndex + 1) + "/" + saveFiles.Count + "）。");
            return;
        }
        string displayName = DisplayNameOf(selectedSave);
        // Overwrites the role-name field with the save's name each time a save is selected.
        displayNameInput.text = displayName;
        ShowInfo("本机存档 " + (saveIndex + 1) + "/" + saveFiles.Count + "：账号 #" + AccountOf(path)
            + "　角色 " + displayName + "　Lv " + LevelOf(selectedSave) + "　金币 " + selectedSave.gold
            + "\n填写账号、新密码和联系方式后点【提交存档】。");
    }

    private static string DisplayNameOf(SavePlayer save)
    {
        string name;
        // Role name stored under main1 in the save's name table; empty if absent.
        return save.nameDic != null && save.nameDic.TryGetValue("main1", out name) ? name : "";
    }

    private static int LevelOf(SavePlayer save)
    {
        // Level of the first actor in the save, or 0 when there are none.
        return save.actors != null && save.actors.Count > 0 ? save.actors[0].level : 0;
    }

    private void ShowInfo(string text)
    {
        infoText.text = text;
    }

    // ---------- 按钮 ----------

    private void OnNextSaveClick()
    {
        if (busy) return;
        // With zero or one file this re-reads index 0 and refreshes the info text.
        if (saveFiles.Count <= 1) { SelectSave(0); return; }
        SelectSave(saveIndex + 1);
    }

    private bool CheckCommon(out string username, out string password, out string contact)
    {
        // Account and contact are trimmed, the password is not. The account needs at least 3
        // characters, the password at least 6, and the contact must be non-empty; only the first
        // failure is shown.
        username = usernameInput.text.Trim();
        password = passwordInput.text;
        contact = contactInput.text.Trim();
        if (username.Length < 3) { ShowInfo("请输入要找回的账号（3 位以上）"); return false; }
        if (password.Length < 6) { ShowInfo("请输入新密码（6 位以上，含字母和数字）"); return false; }
        if (contact.Length == 0) { ShowInfo("请留下联系方式，审核结果会通过它通知你"); return false; }
        return true;
    }

    private async void OnSubmitClick()
    {
        if (busy) return;
        if (selectedSave == null) { ShowInfo("本机没有可提交的存档，请用【无存档申诉】"); return; }
        if (!CheckCommon(out string username, out string password, out string contact)) return;
        // Uses the file at saveIndex, which still matches selectedSave because both change only in
        // SelectSave.
        string path = saveFiles[saveIndex];
        // The hash below is computed over exactly this serialised text, which is also sent as
        // saveJson.
        string json = CloudSaveSerializer.SerializeSave(selectedSave);
        var req = new SaveRecoverySubmitReq
        {
            accountId = AccountOf(path),
            username = username,
            displayName = DisplayNameOf(selectedSave),
            level = LevelOf(selectedSave),
            gold = selectedSave.gold,
            fileName = Path.GetFileName(path),
            saveHash = Sha256(json),
            saveJson = json,
            newPassword = password,
            contact = contact,
            note = noteInput.text.Trim(),
            deviceId = SystemInfo.deviceUniqueIdentifier,
        };
        // Send returns null after showing its own error, so nothing more happens here.
        NetMsg msg = await Send(110, req, "正在提交存档...");
        if (msg == null) return;
        SaveRecoverySubmitResult result = JsonUtility.FromJson<SaveRecoverySubmitResult>(msg.data);
        // A missing result body still prints a message, with request id 0.
        ShowInfo("已提交，申请编号 #" + (result != null ? result.requestId : 0)
            + (result != null && !string.IsNullOrEmpty(result.message) ? "\n" + result.message : "")
            + "\n可点【查询进度】查看审核结果。");
    }

    private async void OnClaimClick()
    {
        if (busy) return;
        if (!CheckCommon(out string username, out string password, out string contact)) return;
        // A claim needs a role name; the field may already hold one from a local save.
        string displayName = displayNameInput.text.Trim();
        if (displayName.Length == 0) { ShowInfo("请输入游戏里的角色名"); return; }
        var req = new SaveRecoveryClaimReq
        {
            username = username,
            displayName = displayName,
            newPassword = password,
            contact = contact,
            note = noteInput.text.Trim(),
            deviceId = SystemInfo.deviceUniqueIdentifier,
        };
        NetMsg msg = await Send(111, req, "正在提交申诉...");
        if (msg == null) return;
        SaveRecoverySubmitResult result = JsonUtility.FromJson<SaveRecoverySubmitResult>(msg.data);
        ShowInfo("申诉已提交" + (result != null && result.requestId > 0 ? "，申请编号 #" + result.requestId : "")
            + (result != null && !string.IsNullOrEmpty(result.message) ? "\n" + result.message : "")
            + "\n可点【查询进度】查看审核结果。");
    }

    private async void OnStatusClick()
    {
        if (busy) return;
        var usernames = new List<string>();
        string typed = usernameInput.text.Trim();
        if (typed.Length > 0) usernames.Add(typed);
        string remembered = PlayerPrefs.GetString(PPKeyUsername, "");
        // The remembered login name is added unless it matches the typed one.
        if (!string.IsNullOrEmpty(remembered) && !usernames.Contains(remembered)) usernames.Add(remembered);
        // Account ids come from every local save file, not just the selected one; duplicates and
        // unparsed 0 ids are dropped.
        long[] accountIds = saveFiles.Select(AccountOf).Where(id => id > 0).Distinct().ToArray();
        if (usernames.Count == 0 && accountIds.Length == 0) { ShowInfo("请输入要查询的账号"); return; }
        var req = new SaveRecoveryStatusReq { accountIds = accountIds, usernames = usernames.ToArray() };
        NetMsg msg = await Send(112, req, "正在查询...");
        if (msg == null) return;
        SaveRecoveryStatusResult result = JsonUtility.FromJson<SaveRecoveryStatusResult>(msg.data);
        if (result == null || result.items == null || result.items.Length == 0)
        {
            ShowInfo("没有查到恢复申请。");
            return;
        }
        // One line per item: the name, an optional (#id), the status and an optional note.
        var lines = result.items.Select(item => (string.IsNullOrEmpty(item.username) ? "" : item.username)
            + (item.accountId > 0 ? "（#" + item.accountId + "）" : "") + "：" + item.status
            + (string.IsNullOrEmpty(item.note) ? "" : "　" + item.note));
        ShowInfo(string.Join("\n", lines));
    }

    // 连上账号服发请求；失败时在 Info 上提示并返回 null
    private async System.Threading.Tasks.Task<NetMsg> Send(int op, object req, string waiting)
    {
        // Set before any await, so repeated clicks are ignored until the finally block clears it.
        busy = true;
        ShowInfo(waiting);
        try
        {
            NetManager mgr = NetManager.Instance;
            if (mgr == null) { ShowInfo("网络服务未初始化"); return null; }
            if (!await mgr.EnsureConnectedAsync()) { ShowInfo("连接服务器失败：请确认服务器已启动"); return null; }
            // A timeout argument of 8000 is passed. A null reply or non-zero code shows the
            // server's message, or a generic one when it is empty.
            NetMsg msg = await mgr.RequestAsync(op, req, 8000);
            if (msg == null || msg.code != 0)
            {
                ShowInfo(msg == null || string.IsNullOrEmpty(msg.msg) ? "服务器无响应，请稍后再试" : msg.msg);
                return null;
            }
            return msg;
        }
        catch (System.Exception e)
        {
            ShowInfo("请求异常：" + e.Message);
            return null;
        }
        finally
        {
            busy = false;
        }
    }

    private static string Sha256(string text)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            // Two lowercase hex digits per byte, so the 32-byte digest becomes 64 characters.
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
