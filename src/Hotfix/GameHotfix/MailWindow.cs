/*
 * Runs the mail window. Open builds the header buttons on the first call only, then shows the
 * window and reloads. Every later path ends in Refresh: opening, the new-mail push, claiming one
 * mail, claiming all, and deleting. Refresh fetches page 1 (at most 20 mails) and rebuilds every
 * row. Claims go through MailFeature and deletion goes straight through HotNet, and each result
 * passes through Done, which sets the status line and reloads.
 */
using UnityEngine;

namespace GameHotfix
{
    /// <summary>
    /// 邮件（op 35 列表 MailListReq → MailListResult；领取一封 / 一键领取走 MailFeature（op 36 / 37，带存档检查点）；
    /// op 38 删除已领取的）。NPC 收购款、世界 BOSS 宝箱都寄到这里；推送 9303 到了就重拉。
    /// </summary>
    static class MailWindow
    {
        const int OpList = 35, OpDelete = 38;
        static HotWindow _win;

        public static void Open()
        {
            if (_win == null)
            {
                _win = new HotWindow("MailWindow", "邮件");
                var row = _win.HeadRow("Actions", null);
                HotWindow.Button(row, "ClaimAll", "一键领取", () => MailFeature.ClaimAll(why => Done(why, "已全部领取")));
                HotWindow.Button(row, "Delete", "删除已领", () => HotNet.Ask(OpDelete, "{}", d => Done(null, "已删除 " + (int?)d["deleted"] + " 封"), Done));
            }
            _win.Show();
            _win.Status = "";
            Refresh();
        }

        /// <summary>推送 9303：新邮件。</summary>
        public static void Changed() { if (_win != null && _win.IsOpen) Refresh(); }

        static void Done(string why) { Done(why, ""); }

        /// <summary>
        /// The status shows the error when why is non-null and the success text otherwise, so one
        /// method serves both outcomes.
        /// </summary>
        static void Done(string why, string ok)
        {
            _win.Status = why ?? ok;
            Refresh();
        }

        /// <summary>
        /// The list is cleared only inside the reply. A failed request keeps the old rows and only
        /// changes the status.
        /// </summary>
        static void Refresh()
        {
            HotNet.Ask(OpList, new MailListReq { page = 1, size = 20 }, d =>
            {
                _win.ClearList();
                var box = JsonUtility.FromJson<MailListResult>(d.ToString());
                _win.ListRow("Count", "共 " + box.total + " 封，未领取 " + box.unclaimed + " 封");
                foreach (MailDto m in box.list ?? new MailDto[0])
                {
                    // The id is copied into a local so that each row's claim button keeps its own
                    // mail id.
                    long id = m.id;
                    var row = _win.ListRow("M" + id, m.title + "｜" + m.rewardText + "｜" + m.createdAt + (m.claimed ? "｜已领取" : ""));
                    // Only unclaimed mails get a claim button. A false result from
                    // MailFeature.Claim turns into the status "领取失败".
                    if (!m.claimed) HotWindow.Button(row, "Claim", "领取", () => MailFeature.Claim(id, ok => Done(ok ? null : "领取失败", "已领取")));
                }
            }, why => _win.Status = why);
        }
    }
}
