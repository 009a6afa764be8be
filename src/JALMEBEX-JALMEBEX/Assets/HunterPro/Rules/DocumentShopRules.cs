/// <summary>
/// 商店价格规则：按物品与当前地点调整最终价格。
/// </summary>
public static class DocumentShopRules
{
    /// <summary>
    /// Prefers the game's active scene id and falls back to the saved location, or an empty string
    /// when neither is available.
    /// </summary>
    private static string CurrentLocation()
    {
        GameManager game = GameManager.GetInstance();
        if (game != null && !string.IsNullOrEmpty(game.activeGameSceneId))
        {
            return game.activeGameSceneId;
        }
        SavePlayer save = SaveManager.GetSavePlayer();
        return save == null ? "" : save.locId;
    }
    /// <summary>商店最终购买价格。</summary>
    public static int BuyPrice(string id, int normalPrice)
    {
        // One item is given a fixed price of 6000 when bought at one particular shop; all other
        // purchases keep the normal price.
        if (id == "ta_shop_125" && CurrentLocation() == "无歌村战车工具武器店")
        {
            return 6000;
        }
        return normalPrice;
    }

    /// <summary>引擎升级最终加工费。</summary>
    public static int EngineUpgradePrice(ItemData next, ItemData current, int normalPrice)
    {
        // A negative price for this engine step is made positive, so -500 becomes 500.
        if (current.id == "te_0050" && next.id == "te_0051" && normalPrice < 0)
        {
            return -normalPrice;
        }
        // One upgrade step has a fixed fee of 670 at one particular shop.
        if (CurrentLocation() == "伊尔镇战车改造店" && current.id == "te_0031" && next.id == "te_0032")
        {
            return 670;
        }
        return normalPrice;
    }
}
