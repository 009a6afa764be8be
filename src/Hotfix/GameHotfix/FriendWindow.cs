/*
 * Shows a friend list that is fetched again from the server on every open, every action and every
 * friend push. Apply and Handle each send one request and call Refresh on success. Refresh
 * rebuilds the rows from the op 16 reply and picks each row's buttons by its type. Every failure
 * is written to the status line through Fail.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 好友（op 15 申请 FriendApplyReq、16 列表 FriendListResult、17 处理 FriendHandleReq{action 1 同意 / 2 拒绝 / 3 删除}）。
    /// 列表里 type 1 好友（可删除）、2 对方申请加我（同意 / 拒绝）、3 我申请的（可撤回）；推送 9301 到了就重拉。
    /// </summary>
    static class FriendWindow
    {
        const int OpApply = 15, OpList = 16, OpHandle = 17;
        static HotWindow _win;
        static InputField _name;

        public static void Open()
        {
            if (_win == null)
            {
                _win = new HotWindow("FriendWindow", "好友");
                var row = _win.HeadRow("Apply", "加好友（名字）：");
                _name = HotWindow.Input(row, "Name", true);
                HotWindow.Button(row, "Send", "申请", Apply);
            }
            _win.Show();
            _win.Status = "";
            Refresh();
        }

        /// <summary>推送 9301：好友关系有变。</summary>
        public static void Changed() { if (_win != null && _win.IsOpen) Refresh(); }

        static void Apply()
        {
            // The name is trimmed before sending. On success, the status uses the name echoed back
            // by the server, then the input is cleared and the list reloaded.
            HotNet.Ask(OpApply, new FriendApplyReq { targetName = _name.text.Trim() },
                d => { _win.Status = "已向 " + (string)d["name"] + " 发出申请"; _name.text = ""; Refresh(); }, Fail);
        }

        static void Handle(int action, long id, string done)
        {
            HotNet.Ask(OpHandle, new FriendHandleReq { action = action, targetId = id }, d => { _win.Status = done; Refresh(); }, Fail);
        }

        static void Refresh()
        {
            HotNet.Ask(OpList, "{}", d =>
            {
                _win.ClearList();
                // The reply object is turned back into text and read with JsonUtility. A missing
                // list becomes an empty array, so the "Empty" row still shows.
                var list = JsonUtility.FromJson<FriendListResult>(d.ToString()).list ?? new FriendDto[0];
                if (list.Length == 0) _win.ListRow("Empty", "还没有好友");
                foreach (FriendDto f in list)
                {
                    // Copying the id into a local gives each row's button lambdas their own id
                    // instead of a shared loop value.
                    long id = f.accountId;
                    // Any type other than 1 or 2 is shown as the player's own pending request and
                    // gets the withdraw button.
                    string what = f.type == 1 ? "好友" : f.type == 2 ? "申请加你为好友" : "等待对方通过";
                    var row = _win.ListRow("F" + id, f.name + "（" + f.online + "）" + what);
                    if (f.type == 2)
                    {
                        HotWindow.Button(row, "Accept", "同意", () => Handle(1, id, "已成为好友"));
                        HotWindow.Button(row, "Refuse", "拒绝", () => Handle(2, id, "已拒绝"));
                    }
                    else HotWindow.Button(row, "Remove", f.type == 1 ? "删除" : "撤回", () => Handle(3, id, f.type == 1 ? "已删除" : "已撤回"));
                }
            }, Fail);
        }

        /// <summary>
        /// The null check lets a late reply report a failure without touching a window that does
        /// not exist.
        /// </summary>
        static void Fail(string why) { if (_win != null) _win.Status = why; }
    }
}
