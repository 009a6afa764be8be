/*
 * Runs the party window. Open builds the invite and leave controls once, then reloads the team
 * state. Incoming pushes store the latest invitation and reload if the window is open. Refresh
 * rebuilds the rows from op 26: first a pending invitation with accept and refuse buttons, then
 * the members. Kick and transfer buttons appear only when the local account is leader. Every
 * request goes through Ask, which reloads after success or failure.
 */
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 组队（op 23 邀请 TeamInviteReq、24 答复 TeamRespondReq、25 退出、26 状态 TeamStateResult、27 踢人 / 28 转让队长 {accountId}）。
    /// 推送 9401 action 1 是别人的邀请：记下来，窗口里给「接受 / 拒绝」；其余变化重拉队伍。
    /// 组好队后遇敌由 TeamBattleClient 自己开房（队友在身边就是协同战斗）。
    /// </summary>
    static class PartyWindow
    {
        const int OpInvite = 23, OpRespond = 24, OpQuit = 25, OpState = 26, OpKick = 27, OpTransfer = 28;
        static HotWindow _win;
        static InputField _name;
        /// <summary>
        /// _invitedTo is the team id of the pending invitation, and 0 means none. A later
        /// invitation push overwrites an earlier one.
        /// </summary>
        static long _invitedTo;
        static string _inviteText;

        public static void Open()
        {
            if (_win == null)
            {
                _win = new HotWindow("TeamWindow", "组队");
                var row = _win.HeadRow("Invite", "邀请入队（名字）：");
                _name = HotWindow.Input(row, "Name", true);
                HotWindow.Button(row, "Send", "邀请", () => Ask(OpInvite, new TeamInviteReq { targetName = _name.text.Trim() }, "邀请已发出"));
                HotWindow.Button(_win.HeadRow("Leave", null), "Quit", "退出队伍", () => Ask(OpQuit, "{}", "已退出队伍"));
            }
            _win.Show();
            _win.Status = "";
            Refresh();
        }

        /// <summary>推送 9401。</summary>
        public static void OnPush(TeamPushMsg msg)
        {
            // Only action 1 records an invitation. Every push, invitation or not, reloads an open
            // window.
            if (msg.action == 1)
            {
                _invitedTo = msg.teamId;
                _inviteText = msg.text;
            }
            if (_win != null && _win.IsOpen) Refresh();
        }

        static void Answer(bool accept)
        {
            long team = _invitedTo;
            // The invitation is cleared before the answer is sent, so the row disappears on the
            // next reload whatever the server replies.
            _invitedTo = 0;
            Ask(OpRespond, new TeamRespondReq { teamId = team, accept = accept }, accept ? "已加入队伍" : "已拒绝邀请");
        }

        static void Ask(int op, object body, string done)
        {
            // Success and failure both reload the list. The status shows the given text on success
            // and the error on failure.
            HotNet.Ask(op, body, d => { _win.Status = done; Refresh(); }, why => { _win.Status = why; Refresh(); });
        }

        static void Refresh()
        {
            HotNet.Ask(OpState, "{}", d =>
            {
                _win.ClearList();
                // The invitation row is drawn before the team check, so it still shows while the
                // player has no team.
                if (_invitedTo > 0)
                {
                    var invite = _win.ListRow("Invitation", _inviteText);
                    HotWindow.Button(invite, "Accept", "接受", () => Answer(true));
                    HotWindow.Button(invite, "Refuse", "拒绝", () => Answer(false));
                }
                var state = JsonUtility.FromJson<TeamStateResult>(d.ToString());
                if (state.teamId <= 0 || state.members == null) { _win.ListRow("None", "你不在队伍中"); return; }
                // The player counts as leader only if their own member entry has isLeader 1.
                bool lead = System.Array.Exists(state.members, m => m.accountId == NetSession.AccountId && m.isLeader == 1);
                foreach (TeamMemberDto m in state.members)
                {
                    long id = m.accountId;
                    bool me = id == NetSession.AccountId;
                    // The player's own row has no location. Others show "在身边" when inRange is 1,
                    // otherwise their location id, or "不在线" when it is empty.
                    string where = me ? "" : m.inRange == 1 ? "（在身边）" : "（" + (string.IsNullOrEmpty(m.locId) ? "不在线" : m.locId) + "）";
                    var row = _win.ListRow("M" + id, (m.isLeader == 1 ? "[队长] " : "") + m.name + where);
                    // Kick and transfer buttons are added only for a leader, and never on their
                    // own row.
                    if (!lead || me) continue;
                    HotWindow.Button(row, "Kick", "踢出", () => Ask(OpKick, new JObject { ["accountId"] = id }, "已踢出"));
                    HotWindow.Button(row, "Lead", "转让队长", () => Ask(OpTransfer, new JObject { ["accountId"] = id }, "已转让队长"));
                }
            }, why => _win.Status = why);
        }
    }
}
