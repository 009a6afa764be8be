namespace GameHotfix
{
    static class ArenaWindow
    {
        public static void Open() { }
    }
}
