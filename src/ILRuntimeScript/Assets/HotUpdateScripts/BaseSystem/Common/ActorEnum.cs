/// <summary>
/// Members take values by position, so inserting one in the middle renumbers every member after it.
/// </summary>
public enum ActorRace
{
    People,//人
    Dog,//狗
    Xiong,//熊
}
public enum ActorProfession
{
    Hunter,//猎人
    Nurse,//护士
    Mechanic,//机械师
    Soldier,//兵士
    Wrestlers,//摔角选手
    Dancer,//舞女
    Artist,//演奏家
    Dog,//猎犬
    Bear,//狩熊者
    /// <summary>
    /// All comes after every real profession; a profession added after it would take a higher value
    /// than All.
    /// </summary>
    All
}
// ActorSelectPanelOpenType is declared once, in Assets/ActorSelectPanel.cs (with UseItem).
