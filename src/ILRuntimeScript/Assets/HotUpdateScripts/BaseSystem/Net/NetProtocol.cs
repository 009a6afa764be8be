/*
 * Collects the numeric codes of the network protocol: battle frame types, chat channels, error
 * codes, operation codes and realtime message types, plus the RealtimeMove payload. Every value is
 * a compile-time const, so the number is embedded in calling code when it compiles. A change
 * reaches only callers rebuilt with it, and codes must stay in step with whatever peer reads them.
 */
namespace TorsaVia
{
    /// <summary>
    /// Frame type codes run from 1 to 27 with 5, 8 and 11 left unassigned; MaxType repeats
    /// TPlayDone's 27, the largest code.
    /// </summary>
    public static class BattleFrameTypes
    {
        public const int TSetup = 1;
        public const int TReady = 2;
        public const int TTurnStart = 3;
        public const int TAct = 4;
        public const int TDamage = 6;
        public const int TDead = 7;
        public const int TMsg = 9;
        public const int TEscape = 10;
        public const int TEnd = 12;
        public const int TCost = 13;
        public const int TCmd = 14;
        public const int TNoJoin = 15;
        public const int TSyncAsk = 16;
        public const int TState = 17;
        public const int TYouAreHost = 18;
        public const int TMateOffline = 19;
        public const int TMateBack = 20;
        public const int TYouAreParticipant = 21;
        public const int THello = 22;
        public const int TBuff = 23;
        public const int TResendReq = 24;
        public const int TResendRep = 25;
        public const int THeal = 26;
        public const int TPlayDone = 27;
        public const int MaxType = 27;
    }

    /// <summary>
    /// Channel codes start at 1, so 0 matches no channel.
    /// </summary>
    public static class ChatCh
    {
        public const int World = 1;
        public const int Zone = 2;
        public const int Team = 3;
        public const int Legion = 4;
        public const int Whisper = 5;
    }

    /// <summary>
    /// OK is 0, and errors are grouped by hundreds: 1001 to 1005 registration, 1101 to 1103 login,
    /// 1201 to 1203 token, zone and resume, and 1301 up parameters, chat, scene, friend, market and
    /// battle-busy states.
    /// </summary>
    public static class NetErr
    {
        public const int OK = 0;
        public const int UsernameExists = 1001;
        public const int BadUsername = 1002;
        public const int BadPassword = 1003;
        public const int BadInviteCode = 1004;
        public const int IpRegLimit = 1005;
        public const int BadLogin = 1101;
        public const int Banned = 1102;
        public const int NotLogin = 1103;
        public const int TokenInvalid = 1201;
        public const int ZoneUnavailable = 1202;
        public const int ResumeExpired = 1203;
        public const int BadParam = 1301;
        public const int ChatEmpty = 1302;
        public const int ChatTooLong = 1303;
        public const int ChatTargetOffline = 1304;
        public const int ChatSelf = 1305;
        public const int ChatChannelClosed = 1306;
        public const int ChatTooFast = 1307;
        public const int ChatNameTaken = 1308;
        public const int SceneRoomFull = 1309;
        public const int FriendNotFound = 1310;
        public const int FriendAlready = 1311;
        public const int MarketNotFound = 1320;
        public const int MarketOff = 1321;
        public const int MarketNotEnough = 1322;
        public const int MarketTooLong = 1323;
        public const int BattleBusySelf = 1360;
        public const int BattleBusyTeamClaim = 1361;
    }

    /// <summary>
    /// Request codes mostly run 1 to 42 in declaration order, skipping 39 and 40; the ones declared
    /// after the push codes sit between 47 and 112.
    /// </summary>
    public static class NetOp
    {
        public const int Register = 1;
        public const int Login = 2;
        public const int Heartbeat = 3;
        public const int Logout = 4;
        public const int ServerList = 5;
        public const int EnterZone = 6;
        public const int SaveArchive = 7;
        public const int LoadArchive = 8;
        public const int SendChat = 9;
        public const int ChatHistory = 10;
        public const int SetDisplayName = 11;
        public const int EnterScene = 12;
        public const int SceneMove = 13;
        public const int SceneState = 14;
        public const int FriendApply = 15;
        public const int FriendList = 16;
        public const int FriendHandle = 17;
        public const int MarketList = 18;
        public const int MarketOnSell = 19;
        public const int MarketOffSell = 20;
        public const int MarketBuy = 21;
        public const int WalletQuery = 22;
        public const int TeamInvite = 23;
        public const int TeamRespond = 24;
        public const int TeamQuit = 25;
        public const int TeamState = 26;
        public const int TeamKick = 27;
        public const int TeamTransfer = 28;
        public const int BattleStart = 29;
        public const int BattleEnd = 30;
        public const int BattleCmd = 31;
        public const int BattleEvent = 32;
        public const int ResumeZone = 33;
        public const int MarketClaim = 34;
        public const int MailList = 35;
        public const int MailClaim = 36;
        public const int MailClaimAll = 37;
        public const int MailDeleteClaimed = 38;
        public const int BattleSnapshotSave = 41;
        public const int BattleSnapshotLoad = 42;
        /// <summary>
        /// Every code from 9001 up is a Push or Notice, grouped by hundreds: 9001 kick, 9100 chat,
        /// 9200 scene, 9301 to 9303 friend, market and mail, and 9401 to 9410 team and battle.
        /// </summary>
        public const int KickNotice = 9001;
        public const int ChatPush = 9100;
        public const int ScenePush = 9200;
        public const int FriendPush = 9301;
        public const int MarketPush = 9302;
        public const int MailPush = 9303;
        public const int TeamPush = 9401;
        public const int BattlePush = 9402;
        public const int BattleFramePush = 9403;
        public const int ServerBattlePush = 9410;
        public const int ServerBattleOpen = 56;
        public const int BattleRunOpen = 59;
        public const int BattleClientSettle = 60;
        public const int SaveRecoverySubmit = 110;
        public const int SaveRecoveryClaim = 111;
        public const int SaveRecoveryStatus = 112;
        public const int SmsSendCode = 47;
        public const int LoginByPhone = 48;
        public const int PhoneBindQuery = 59;
    }

    /// <summary>
    /// One movement sample: a sequence number, a float timestamp, a 2D position, the moving unit's
    /// string id, and a facing carried as a string rather than the Direction enum.
    /// </summary>
    public struct RealtimeMove
    {
        public int Seq;
        public float Ts;
        public float X;
        public float Y;
        public string UnitId;
        public string Dir;
    }

    /// <summary>
    /// Type tags are bytes, unlike the int codes above, and 0 matches none of them.
    /// </summary>
    public static class RealtimeType
    {
        public const byte Hello = 1;
        public const byte HelloAck = 2;
        public const byte Move = 3;
    }
}
