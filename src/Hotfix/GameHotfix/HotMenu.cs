/*
 * Adds entry buttons for the hot-update windows to the game's own button bar. Each button is a
 * clone of the bar's RankBtn, placed in a row to its right. Entries whose name already exists in
 * the bar are skipped, so calling this again does not add duplicates. Nothing is added when the
 * bar or RankBtn cannot be found.
 */
using System;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 进游戏世界时（HotfixMain.OnEnterGame）往游戏自己的功能按钮栏 GnBtnPanel 里加热更层的入口：
    /// 照「排行榜」按钮壳（RankBtn，WorldBossPlayerEntry 也克隆它）克隆，一字排在它右边。
    /// </summary>
    static class HotMenu
    {
        /// <summary>
        /// An entry's position in this array sets its slot: index i goes i+1 button widths to the
        /// right of RankBtn.
        /// </summary>
        static readonly (string name, string label, Action open)[] Entries =
        {
            ("ChatBtn", "聊天", ChatWindow.Open),
            ("FriendBtn", "好友", FriendWindow.Open),
            ("TeamBtn", "组队", PartyWindow.Open),
            ("MarketBtn", "交易行", MarketWindow.Open),
            ("MailBtn", "邮件", MailWindow.Open),
            ("ArenaBtn", "竞技场", ArenaWindow.Open),
            ("DiamondTankBtn", "钻石战车", () => DiamondTankCatalogPanel.Open(DiamondTankPresentation.Ids[0])),
        };

        public static void AddButtons()
        {
            GameObject panel = GameObject.Find("GnBtnPanel");
            Transform rank = panel != null ? panel.transform.Find("RankBtn") : null;
            if (rank == null)
            {
                HotfixBridge.Log("游戏画面里没有功能按钮栏 GnBtnPanel/RankBtn，热更入口没加");
                return;
            }
            var shell = (RectTransform)rank;
            for (int i = 0; i < Entries.Length; i++)
            {
                var (name, label, open) = Entries[i];
                // A skipped entry keeps its slot, because the position below uses i and not a
                // count of added buttons.
                if (panel.transform.Find(name) != null) continue;
                GameObject go = UnityEngine.Object.Instantiate(rank.gameObject, panel.transform);
                go.name = name;
                ((RectTransform)go.transform).anchoredPosition = shell.anchoredPosition + new Vector2((i + 1) * (shell.rect.width + 8f), 0f);
                Text text = go.GetComponentInChildren<Text>(true);
                if (text != null) text.text = label;
                var button = go.GetComponent<Button>();
                // A fresh event replaces the listeners copied from RankBtn, so the clone no longer
                // opens the ranking and runs only its own open action.
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() => open());
            }
        }
    }
}
