namespace GameHotfix
{
    static class MarketWindow
    {
        public static void Open() { }
        public static void Changed() { }
    }
}
