/*
 * Builds the arena window once and reuses it; each Open clears the status and refreshes the
 * standing. Both server calls send the same team payload from Team(). The match reply is passed as
 * JSON to Native.ArenaBegin, and the window closes only if that call succeeds.
 */
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 猎人竞技场（天梯）。打开时把本队阵容（CloudSaveManager.SerializeTeamSnapshot，实力由服务器按快照算）登记给服务器
    /// 并拉积分、今日剩余场次和上一场结果（op 2704）；「开始排位」（op 2705）由服务器按积分和实力配对手、回对局档案
    /// HunterArenaEngineProbe.Job，交给 HunterArenaPreview.BeginOnline 开战（之后的回合 2701~2703 是它自己的事）。
    /// </summary>
    static class ArenaWindow
    {
        const int OpLadder = 2704, OpMatch = 2705;
        static HotWindow _win;
        static Text _standing, _latest;

        public static void Open()
        {
            // Created lazily on first open; the two Text references are kept in statics so that
            // Refresh can update them later.
            if (_win == null)
            {
                _win = new HotWindow("ArenaWindow", "猎人竞技场");
                _standing = _win.HeadRow("Standing", "积分").GetComponentInChildren<Text>();
                _latest = _win.HeadRow("Latest", "上一场：无").GetComponentInChildren<Text>();
                HotWindow.Button(_win.HeadRow("Actions", null), "Start", "开始排位", Start);
            }
            _win.Show();
            _win.Status = "";
            Refresh();
        }

        static JObject Team()
        {
            // The payload has the shape {"team":{"snapshot":...,"tactic":0}}, with the snapshot
            // taken from the current save on each call.
            return new JObject { ["team"] = new JObject { ["snapshot"] = CloudSaveManager.SerializeTeamSnapshot(Native.Save()), ["tactic"] = 0 } };
        }

        static void Refresh()
        {
            HotNet.Ask(OpLadder, Team(), d =>
            {
                // The daily limit of 20 is fixed in this text, not read from the reply.
                _standing.text = "积分 " + d["score"] + "｜今日剩余 " + d["remaining"] + "/20 场";
                JToken last = d["latest"];
                if (last != null && last.Type == JTokenType.Object)
                {
                    // Only "Win" and "Loss" are mapped; any other outcome, including a missing
                    // one, shows as a draw.
                    string outcome = (string)last["outcome"] == "Win" ? "胜" : (string)last["outcome"] == "Loss" ? "负" : "平";
                    int delta = (int)last["delta"];
                    // A plus sign is added for non-negative deltas: 15 shows as "+15" and 0 as
                    // "+0", while -8 stays "-8".
                    _latest.text = "上一场：对 " + last["opponent"] + " " + outcome + "，积分 " + last["score"] + "（" + (delta >= 0 ? "+" : "") + delta + "）";
                }
            }, why => _win.Status = why);
        }

        static void Start()
        {
            if (HotfixBridge.IsInBattle()) { _win.Status = "现在不能开战"; return; }
            _win.Status = "正在匹配对手……";
            HotNet.Ask(OpMatch, Team(), job =>
            {
                _win.Status = "对手：" + job["defender"]["name"] + "（积分 " + job["defenderScore"] + "）";
                // If the native side refuses to start, the window stays open with a message; on
                // success it closes.
                if (!Native.ArenaBegin(job.ToString())) { _win.Status = "现在不能开战"; return; }
                _win.Close();
            }, why => _win.Status = why);
        }
    }
}
