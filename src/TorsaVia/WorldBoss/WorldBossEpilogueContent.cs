/*
 * Holds the epilogue text constants and shows one of them in the aside panel as a paged dialog
 * that pauses the game until the last page is dismissed. Show measures the text box at a
 * temporarily enlarged height and passes the text to Pages, which picks a font size and a page
 * split. Show then chains the pages through the panel's callback. Statue text has its closing
 * attribution line removed from the body and shown on the final page instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossEpilogueContent
    {
        public const string TaskName = "朋友的礼物", FindAgent = "到共创者广场找代理人", OpenChest = "打开共创者广场宝箱领取礼物";
        public const string Letter = "尊敬的猎人：\n\n经历了一周的调查，追猎与讨伐，我们终于阻止了断章之影对废土造成严重破坏，大家辛苦了。讨伐已经告一段落，但事情似乎还没结束，在拉多镇外新建的广场上有人正在等你，去和他谈谈给这次事件画上完美句号吧！\n\n猎人协会";
        public const string Statue = "从旧荧屏亮起，就此开启废土的旅途。岁月流转，主机早已蒙尘，但战车引擎的轰鸣，永远会在热爱之人耳边回响。愿所有赏金猎人，永远保有奔赴未知的勇气。\n\n——首席共创者 林远舟";
        public const string AboutSquare = "这里是共创者广场，是为了表彰那些对废土有杰出贡献的猎人修建的，在旁边的共创者雕像下，你还能看到他们对废土的寄语。\n\n我是共创者代理人，负责帮共创者传递信和打理废土事务。";
        public const string AboutBoss = "你好猎人，感谢你在这次断章之影讨伐中做出的贡献。\n\n这次断章之影吞噬的负面情绪正是来自于共创者林远舟，但断章之影表现出的并不是故事的全貌。\n\n废土的日子从来不容易，每天都有数不清的困难等我们去面对，谁都会有坏心情，但生活不止有困难和坏情绪，也有人们相互的帮助，胜利的喜悦，以及重要之人的笑容。\n\n所以我的朋友，不要像断章之影一样被困在事物不好的一面中。\n\n就像林远舟说的要“永远保有奔赴未知的勇气。”\n\n旁边的箱子里是共创者林远舟为你准备的礼物，祝你狩猎愉快！";
        public static void Show(string content, UnityAction done = null)
        {
            var panel = AsidePanel.GetInstance(); var gm = GameManager.GetInstance();
            if (panel == null || gm == null) return;
            RectTransform area = panel.transform.Find("Main/Content").GetComponent<RectTransform>(); Text text = area.GetChild(0).GetComponent<Text>();
            // The height is set to 480 only while the canvases are forced to rebuild, so the
            // measured text rect reflects that height; the old size is restored before anything
            // opens.
            Vector2 old = area.sizeDelta; area.sizeDelta = new Vector2(old.x, 480); Canvas.ForceUpdateCanvases(); Vector2 size = text.rectTransform.rect.size; area.sizeDelta = old;
            string attribution = content == Statue ? "——首席共创者 林远舟" : null;
            // Only text equal to Statue gets this treatment. Its last blank-line-separated
            // paragraph is cut off, and 76 units of height are kept free for the attribution.
            if (attribution != null) { content = content.Substring(0, content.LastIndexOf("\n\n", StringComparison.Ordinal)); size.y -= 76; }
            string[] pages = Pages(WorldBossPhaseTwoRules.PlayerText(content), text, size, out int fontSize); int page = 0;
            gm.isPause = true; Show();
            void Show()
            {
                // page is incremented before the comparison, so only the last page carries the
                // attribution. After the last page the panel closes, the pause lifts and done
                // runs.
                if (page < pages.Length) panel.OpenCompact(pages[page++], fontSize, Show, page == pages.Length ? attribution : null);
                else { panel.Close(); gm.isPause = false; done?.Invoke(); }
            }
        }
        public static string[] Pages(string content, Text text, Vector2 size, out int fontSize)
        {
            // Blank lines between paragraphs collapse to single newlines, so the measured text and
            // the break positions match.
            content = content.Replace("\r", "").Replace("\n\n", "\n").Trim(); TextGenerator generator = new TextGenerator();
            // Measures height with best-fit off and vertical overflow allowed, divides by
            // pixelsPerUnit, and allows an 8-unit margin below the box height.
            bool Fits(string value, int font) { TextGenerationSettings settings = text.GetGenerationSettings(size); settings.fontSize = font; settings.lineSpacing = 1; settings.resizeTextForBestFit = false; settings.verticalOverflow = VerticalWrapMode.Overflow; return generator.GetPreferredHeight(value, settings) / text.pixelsPerUnit <= size.y - 8; }
            fontSize = 48; if (Fits(content, fontSize)) return new[] { content };

            // Each break is the index just after a sentence end or newline. The final character is
            // skipped, so no break leaves an empty tail.
            List<int> breaks = new List<int>(); for (int i = 0; i < content.Length - 1; i++) if ("。！？\n".IndexOf(content[i]) >= 0) breaks.Add(i + 1);
            // 首选整段平均两页；版式允许字号下降到36，仍超长时才退回普通换行。
            for (int font = 48; font >= 36; font -= 2)
            {
                int split = -1, score = int.MaxValue;
                foreach (int i in breaks)
                {
                    string one = content.Substring(0, i).Trim(), two = content.Substring(i).Trim(); int diff = Math.Abs(one.Length - two.Length);
                    // The fitting break with the smallest length difference wins, so halves of 40
                    // and 46 beat halves of 30 and 56. Because the comparison is strict, ties keep
                    // the earlier break.
                    if (one.Length > 0 && two.Length > 0 && diff < score && Fits(one, font) && Fits(two, font)) { split = i; score = diff; }
                }
                if (split >= 0) { fontSize = font; return new[] { content.Substring(0, split).Trim(), content.Substring(split).Trim() }; }
            }
            // Fallback gives one page per line at size 36, without checking fit.
            fontSize = 36; return content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
