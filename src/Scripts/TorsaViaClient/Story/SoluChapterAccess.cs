/*
 * When the local chapter is active, only the listed towns plus solu are allowed, and map names
 * containing any blocked fragment are refused. Otherwise everything is allowed. Arriving at 索鲁镇
 * sets the visited flag to 1.
 */
using System.Linq;
public static class SoluChapterAccess {
    internal const string TownVisited="solu-town-visited";
    internal static void RecordTownArrival(SavePlayer save,string mapId){
        if(mapId=="索鲁镇")save.UpdateEventStat(TownVisited,1);
    }
    public static readonly string[] ExistingTowns={"laduo","lierenxiehui","maiji","bobu",
        "HuanbaoFactory","aoduo","luoke","fuli","yier","wuge"};
    public static bool AllowsTown(string id)
    { return !SoluChapterStory.Local || ExistingTowns.Contains(id) || id=="solu"; }
    public static bool AllowsMap(string name)
    { if(!SoluChapterStory.Local)return true;
      return !new[]{"伊甸","大瀑布","塔镇","大沙漠","阳关村","卡拉","地狱门"}.Any(x=>name!=null&&name.Contains(x)); }
}
