/*
 * Works out the window size and its centred position for a given screen. The size comes either
 * from the player's manual size or from a percentage cap filled at the design aspect ratio. It
 * also builds a readable reason string describing which path was taken. Even is used throughout to
 * round sizes down to even numbers. When the screen or the result is rejected, all numeric outputs
 * stay 0, and callers can detect this from w == 0.
 */
using UnityEngine;

/// <summary>
/// 窗口尺寸计算 —— 纯函数，不调用任何 Windows API，
/// 便于单独审查。
/// </summary>
public static class DisplayCalc
{
    public const int MinWindowW = 640;
    public const int MinWindowH = 360;
    public const int MinPercent = 10;
    public const int MaxPercentLimit = 100;   // 百分比上限卡到 100，窗口不超过屏幕

    /// <summary>
    /// 按配置算出要落到窗口的尺寸与位置。
    /// - 非手动：<paramref name="manualSize"/> = false 时忽略手动值，用百分比算；
    /// - 手动时尊重玩家的 <paramref name="manualW"/>×<paramref name="manualH"/>（只夹取不超屏幕 + 居中）；
    /// - 策略 = 按设计比例在上限内取最大，结果尽量不小于 640×360 且为偶数。
    /// </summary>
    public static void CalcWindowRect(
        int screenW, int screenH, int designW, int designH, int maxPercent,
        bool manualSize, int manualW, int manualH,
        out int w, out int h, out int x, out int y, out string reason)
    {
        w = 0; h = 0; x = 0; y = 0; reason = "";

        // A non-positive ratio part would divide by zero in the fill step below, so 16:9 is used
        // instead.
        if (designW <= 0 || designH <= 0) { designW = 16; designH = 9; reason += "设计比例非法 → 退回 16:9；"; }
        if (maxPercent < MinPercent) maxPercent = MinPercent;
        if (maxPercent > MaxPercentLimit) maxPercent = MaxPercentLimit;

        // Screens below 320x240 leave w, h, x and y at 0 and only report the reason.
        if (screenW < 320 || screenH < 240)
        {
            reason += "屏幕尺寸非法（" + screenW + "x" + screenH + "）→ 不调整窗口";
            return;
        }

        // 实际最小下限：屏幕比 640x360 还小就顶到那一块屏的原尺寸。
        int reqMinW = screenW < MinWindowW ? screenW : MinWindowW;
        int reqMinH = screenH < MinWindowH ? screenH : MinWindowH;

        // 玩家手动选了尺寸 → 尊重，只做"不超屏幕 + 居中 + 满足下限"。
        if (manualSize && manualW > 0 && manualH > 0)
        {
            long mw = manualW, mh = manualH;
            if (mw > screenW || mh > screenH)
            {
                // Cross-multiplication compares aspect ratios without floating point. For example,
                // manual 3000x1000 on 1920x1080 gives 1920*1000 <= 1080*3000, so width is the
                // binding side: mh = 1000*1920/3000 = 640 and mw = 1920, which keeps the manual
                // ratio.
                if (screenW * mh <= screenH * mw) { mh = mh * screenW / mw; mw = screenW; }
                else { mw = mw * screenH / mh; mh = screenH; }
            }
            int mwE = Even(mw), mhE = Even(mh);
            if (mwE < reqMinW) mwE = Even(reqMinW);
            if (mhE < reqMinH) mhE = Even(reqMinH);
            // Clamping to the screen runs after the floor, so the result can never go off screen.
            if (mwE > screenW) mwE = Even(screenW);
            if (mhE > screenH) mhE = Even(screenH);
            w = mwE; h = mhE;
            x = (screenW - w) / 2; y = (screenH - h) / 2;
            reason += "尊重玩家手动尺寸（" + w + "x" + h + "，只做不超屏夹取 + 居中）";
            return;
        }

        // 窗口尺寸上限 = 屏幕 × maxPercent%
        long limitW = (long)screenW * maxPercent / 100;
        long limitH = (long)screenH * maxPercent / 100;

        // 按设计比例塞满上限：高度够用就以高为基准；宽卡住就以宽为基准算高
        long finalW, finalH;
        // Width that fills the full height at the design ratio. At 80% with 16:9 this is 864*16/9
        // = 1536 <= 1536, so the result is 1536x864 centred at (192,108). A 4:3 design on
        // 1920x1080 at 100% gives 1440 <= 1920, so the result is 1440x1080.
        long fillW = limitH * designW / designH;
        if (fillW <= limitW) { finalW = fillW; finalH = limitH; }
        else { finalW = limitW; finalH = limitW * designH / designW; }

        // 裁成偶数 + 保证不小于下限 + 不超上限
        finalW = Even(finalW); finalH = Even(finalH);
        if (finalW < reqMinW) finalW = Even(reqMinW);
        if (finalH < reqMinH) finalH = Even(reqMinH);
        // The cap runs after the floor, so the percentage wins. At 10% of 1920x1080 the floor
        // first raises the size to 640x360, then the cap brings it back to 192x108.
        if (finalW > limitW) finalW = Even(limitW);
        if (finalH > limitH) finalH = Even(limitH);

        if (finalW < 2 || finalH < 2)
        {
            reason += "算出的窗口尺寸太小（屏幕 " + screenW + "x" + screenH + "）→ 不调整窗口";
            return;
        }

        w = (int)finalW; h = (int)finalH;
        x = (screenW - w) / 2;
        y = (screenH - h) / 2;

        reason += "自适应：屏幕 " + screenW + "x" + screenH + " 的 " + maxPercent + "% 上限内，按设计比 "
                  + designW + ":" + designH + " 取最大 → " + w + "x" + h + "，居中 (" + x + "," + y + ")";
    }

    /// <summary>裁成偶数（向下减 1），<= 0 返 0。</summary>
    public static int Even(long v)
    {
        if (v <= 0) return 0;
        // Clears the lowest bit, so 7 becomes 6 and 8 stays 8. The result is cast to int, so
        // callers pass values within screen range.
        return (int)(v - (v & 1));
    }
}
