/*
 * Wraps a name in bold rich text and gives each character its own colour, cycling through
 * StarConfig.Rainbow; an empty name or an empty palette returns the name unchanged.
 */
using System.Text;

namespace GameHotfix
{
    /// <summary>彩名（世界 BOSS 里猎人的头顶名 WorldBossHunterVisual.Name）：每个字循环取 StarConfig.Rainbow 的一色并加粗（富文本）。</summary>
    public static class RainbowNameFeature
    {
        public static string BuildRainbow(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string[] colors = StarConfig.Rainbow;
            if (colors == null || colors.Length == 0) return name;
            var sb = new StringBuilder("<b>");
            int n = 0;
            for (int i = 0; i < name.Length; i++)
            {
                // 代理对（生僻字 / 表情）整个字符一起上色
                int len = char.IsHighSurrogate(name[i]) && i + 1 < name.Length ? 2 : 1;
                // n counts characters, not code units. With 3 colours, "ab😀c" colours a with 0, b
                // with 1, the emoji's two units together with 2, and c with 0 again.
                sb.Append("<color=").Append(colors[n++ % colors.Length]).Append('>')
                  .Append(name, i, len).Append("</color>");
                // This skips the low surrogate that was already appended, so the loop's own i++
                // lands on the next character.
                i += len - 1;
            }
            return sb.Append("</b>").ToString();
        }
    }
}
