/// <summary>
/// Holds the string keys that name buffs and equipment affixes, so code can refer to a key by field
/// instead of by a typed literal. Every field's value is the same text as its own name, and since
/// field names are unique within a class, no two keys share a value. All members are internal,
/// visible only inside this assembly. The first two are const, fixed at compile time and usable as
/// switch case labels or attribute arguments; the rest are static readonly, set when the class is
/// first initialized and not usable there.
/// </summary>
public class BuffID
{
    //烈性
    internal const string affix_xuli = "affix_xuli";
    //坍蓄
    internal const string affix_tanxu = "affix_tanxu";
    //破盈
    static internal readonly string affix_poying = "affix_poying";
    /// <summary>
    /// From here on the keys are static readonly, not const, so none of them can be written as a
    /// case label in a switch; they have to be matched with ordinary string equality.
    /// </summary>
    static internal readonly string ranshao = "ranshao";
    static internal readonly string bingdong = "bingdong";
    static internal readonly string fangyu = "fangyu";
    static internal readonly string yanhu = "yanhu";
	static internal readonly string beituxi = "beituxi";
	static internal readonly string zhongtiedan = "zhongtiedan";
    /// <summary>
    /// Keys mix casing styles, as in usingTiedan beside InTheSky, and string comparison is
    /// case-sensitive by default, so a key has to be matched exactly as written here.
    /// </summary>
    static internal readonly string usingTiedan = "usingTiedan";
    static internal readonly string zhongGangdan = "zhongGangdan";
    static internal readonly string jupaoCD = "jupaoCD";
    static internal readonly string shengcunbenneng = "shengcunbenneng";
    static internal readonly string juji = "juji";
    static internal readonly string tiedanFlag = "tiedanFlag";
    static internal readonly string gupaoAmmo = "gupaoAmmo";
    static internal readonly string damageResist = "damageResist";
    static internal readonly string hpMaxUp = "hpMaxUp";
    static internal readonly string atkUp = "atkUp";
    static internal readonly string atkUp2 = "atkUp2";
    static internal readonly string wanbahua = "wanbahua";
    static internal readonly string shuigui = "shuigui";
    static internal readonly string InTheSky = "InTheSky";
    static internal readonly string saniao = "saniao";
    static internal readonly string anshichiyao = "anshichiyao";
    static internal readonly string ningsong = "ningsong";
    static internal readonly string bahuajia = "bahuajia";
    static internal readonly string qianshuimujing = "qianshuimujing";
    static internal readonly string shajiao = "shajiao";
    static internal readonly string UnderTheGround = "UnderTheGround";
    static internal readonly string shajiaoshoutao = "shajiaoshoutao";
    static internal readonly string shajiaoBlade = "shajiaoBlade";
    static internal readonly string liuxue = "liuxue";
    static internal readonly string jiang = "jiang";
    static internal readonly string hitDown = "hitDown";
    static internal readonly string dadengtoukui = "dadengtoukui";
    
    static internal readonly string sleep = "sleep";
    static internal readonly string jiakechong = "jiakechong";
    static internal readonly string xietongFlag = "xietongFlag";
    static internal readonly string fanjiFlag = "fanjiFlag";

    static internal readonly string bashouluanwu = "bashouluanwu";
    static internal readonly string maxieer = "maxieer";
    static internal readonly string maxieerxutuo = "maxieerxutuo";
    static internal readonly string zisekutou = "zisekutou";
    static internal readonly string storyYanhu = "storyYanhu";
    static internal readonly string bianxingchong = "bianxingchong";
    static internal readonly string kangsuanmianju = "kangsuanmianju";

    static internal readonly string chongzhuang = "chongzhuang";

    //传说词缀buff
    static internal readonly string legend_xuexing = "legend_xuexing";
    /// <summary>
    /// The legend_ keys reuse some stems of the affix_ keys, as legend_jichou does with
    /// affix_jichou; the prefix keeps the two values different, so they are separate keys.
    /// </summary>
    static internal readonly string legend_tiegu = "legend_tiegu";
    static internal readonly string legend_pohuai = "legend_pohuai";
    static internal readonly string legend_gaosu = "legend_gaosu";
    static internal readonly string legend_bumie = "legend_bumie";
    static internal readonly string legend_jichou = "legend_jichou";
    static internal readonly string legend_lianyu = "legend_lianyu";

    /// <summary>
    /// affix_yuqiang, affix_poshi and affix_xinyan are readonly, while affix_xuli and affix_tanxu
    /// at the top are const, so only those two affix keys are compile-time constants.
    /// </summary>
    static internal readonly string affix_yuqiang = "affix_yuqiang";
    static internal readonly string affix_poshi = "affix_poshi";
    static internal readonly string affix_xinyan = "affix_xinyan";
    
    static internal readonly string affix_relie = "affix_relie";
    static internal readonly string affix_linlie = "affix_linlie";
    static internal readonly string affix_shuangdan = "affix_shuangdan";
    static internal readonly string affix_jilie = "affix_jilie";
    static internal readonly string affix_duwang = "affix_duwang";
    static internal readonly string affix_pili = "affix_pili";
    static internal readonly string affix_zhener = "affix_zhener";
    static internal readonly string affix_wangqie = "affix_wangqie";
    static internal readonly string affix_zhennv = "affix_zhennv";
    static internal readonly string affix_zhongzhan = "affix_zhongzhan";
    static internal readonly string affix_shane = "affix_shane";
    static internal readonly string affix_dongxi = "affix_dongxi";
    static internal readonly string affix_wanmei = "affix_wanmei";
    static internal readonly string affix_xiangong = "affix_xiangong";
    static internal readonly string affix_yiliao = "affix_yiliao";
    static internal readonly string affix_zhenhun = "affix_zhenhun";
    static internal readonly string affix_kuangbiao = "affix_kuangbiao";
    static internal readonly string affix_kuangzhan = "affix_kuangzhan";
    static internal readonly string affix_huixin = "affix_huixin";
    static internal readonly string affix_jinzhun = "affix_jinzhun";
    static internal readonly string affix_chaohui = "affix_chaohui";
    static internal readonly string affix_saoshe = "affix_saoshe";
    static internal readonly string affix_jichou = "affix_jichou";
    /// <summary>
    /// affix_xietong and affix_fanji are different keys from xietongFlag and fanjiFlag above; their
    /// values differ, so neither one matches the other in a string comparison.
    /// </summary>
    static internal readonly string affix_xietong = "affix_xietong";
    static internal readonly string affix_fanji = "affix_fanji";
    static internal readonly string affix_kongjiang = "affix_kongjiang";
    static internal readonly string affix_lunshi = "affix_lunshi";
    /// <summary>
    /// A key appended here should keep its value equal to its field name, since that is what keeps
    /// every key unique.
    /// </summary>
    static internal readonly string affix_zhuangjia = "affix_zhuangjia";
}
