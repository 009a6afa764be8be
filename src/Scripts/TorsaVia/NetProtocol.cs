/*
 * Defines the serializable message shapes exchanged with the server and the static session state
 * used by the network manager. NetMsg is the envelope for every request reply and push; callers
 * treat code 0 as success and parse the data string as JSON into the shapes below. NetSession
 * holds the account credentials, zone id, zone address and resume token that reconnection reads.
 * Its Reset clears all of them and also resets the equipment devour party.
 */
using System;

namespace TorsaVia
{
    /// <summary>
    /// RequestAsync produces code -1 locally when there is no connection or on timeout; msg and
    /// data default to empty strings instead of null.
    /// </summary>
    [Serializable] public class NetMsg { public int op; public int code; public string msg = ""; public string data = ""; }
    
    [Serializable] public class RegisterReq { public string username; public string password; public string inviteCode; public string version; public string deviceId; public string phone; public string smsCode; }
    
    [Serializable] public class SmsSendCodeReq { public string phone; public int scene; public string deviceId; }
    
    [Serializable] public class LoginByPhoneReq { public string phone; public string code; public string version; }
    [Serializable] public class LoginReq { public string username; public string password; public string version; }
    [Serializable] public class HeartbeatReq { public long clientTime; }
    [Serializable] public class LoginResult { public string token; public long accountId; public string username; public string inviteCode; public int inviteeCount; }
    [Serializable] public class HeartbeatResult { public long serverTime; }
    
    [Serializable] public class ZoneInfo { public int serverId; public string name; public int status; public string host; public int port; public int onlineCount;}
    [Serializable] public class ServerListResult { public ZoneInfo[] zones; }
    [Serializable] public class EnterZoneReq { public string token; }
    [Serializable] public class EnterZoneResult { public long accountId; public string username; public int serverId; public string resumeToken; public int udpPort; public bool equipmentGrantSupported; public bool dropTokenSupported; }
    /// <summary>
    /// Sent on reconnect with NetSession.ResumeToken; a reply code of 1203 makes the reconnect loop
    /// give up.
    /// </summary>
    [Serializable] public class ResumeZoneReq { public string resumeToken; }
    [Serializable] public class ResumeZoneResult { public long accountId; public string username; public int serverId; }
    [Serializable] public class SaveArchiveReq { public string data; public int gold; public int level; public string sign; public int zip; public long accountId; }
    [Serializable] public class LoadArchiveReq { public int zip; }
    [Serializable] public class LoadArchiveResult { public int goldIncomeProtocol; public bool exists; public string data; public int gold; public int level; public long updatedAtMs; public int zip; }
    [Serializable] public class SaveRecoverySubmitReq
    {
        public long accountId; public string username; public string displayName; public int level; public long gold;
        public string fileName; public string saveHash; public string saveJson; public string newPassword; public string newPhone; public string contact; public string note; public string deviceId;
    }
    [Serializable] public class SaveRecoverySubmitResult { public long requestId; public string message; }
    [Serializable] public class SaveRecoveryClaimReq
    {
        public string username; public string displayName; public string newPassword; public string newPhone; public string contact; public string note; public string deviceId;
    }
    [Serializable] public class SaveRecoveryStatusReq { public long[] accountIds; public string[] usernames; }
    [Serializable] public class SaveRecoveryStatusItem { public long accountId; public string username; public string status; public string note; }
    [Serializable] public class SaveRecoveryStatusResult { public SaveRecoveryStatusItem[] items; }
    [Serializable] public class ChatSendReq { public int channel; public string target; public string content; }

    [Serializable] public class FollowerWrap { public string unitId; public string vehicleId; public string skinId; }

    [Serializable] public class EnterSceneReq { public string locId; public float x; public float y; public string dir; public int state; public string vehicleId; public string unitId; public FollowerWrap[] followers; public string skinId; }
    [Serializable] public class SceneMoveReq { public float x; public float y; public string dir; public string unitId; public int seq; public float ts; public string skinId; }
    [Serializable] public class SceneStateReq { public int state; public string vehicleId; public string unitId; public FollowerWrap[] followers; public string skinId; }
    [Serializable]
    public class ScenePlayerInfo
    {
        public long accountId; public string name; public string titleId;
        public string locId; public float x; public float y; public string dir; public int state; public string vehicleId; public string unitId;
        public int left;
        public FollowerWrap[] followers;
        public int seq; public float ts;
        public string skinId;
    }
    [Serializable] public class EnterSceneResult { public ScenePlayerInfo[] players; }
    [Serializable] public class ScenePushMsg { public int action; public ScenePlayerInfo player; }
    [Serializable] public class SetDisplayNameReq { public string name; }
    /// <summary>
    /// When this name differs from the one sent, the network manager adopts it into the local save.
    /// </summary>
    [Serializable] public class SetDisplayNameResult { public string name; }
    [Serializable] public class ChatHistoryReq { public int channel; }
    [Serializable]
    public class ChatMessage
    {
        public int channel; public long fromAccountId; public string fromName; public string toName;
        public string content; public long timeMs;
    }
    [Serializable] public class ChatHistoryResult { public ChatMessage[] messages; }

    /// <summary>
    /// Plain static fields shared process-wide; nothing here is synchronized.
    /// </summary>
    public static class NetSession
    {
        public static string Username = "";
        public static string Token = "";
        public static long AccountId = 0;
        public static string InviteCode = "";
        public static int InviteeCount = 0;
        /// <summary>
        /// Zero or less means no zone was entered, and the manager then neither reconnects nor
        /// reports a display name.
        /// </summary>
        public static int ServerId = 0;
        public static string ServerName = "";   // 区服展示名
        /// <summary>
        /// Empty means a drop sends the player back to login instead of starting the reconnect
        /// loop.
        /// </summary>
        public static string ResumeToken = "";
        /// <summary>
        /// Target of the reconnect loop; an empty host falls back to the manager's ServerHost.
        /// </summary>
        public static string ZoneHost = "";
        public static int ZonePort = 0;
        public static int UdpPort = 0;
        /// <summary>
        /// True only for a positive account id, so Reset makes it false.
        /// </summary>
        public static bool IsLoggedIn => AccountId > 0;
        /// <summary>
        /// Called on kick, on a failed reconnect and when a drop has no resume token, which leaves
        /// the session empty before the return to login.
        /// </summary>
        public static void Reset()
        {
            Username = ""; Token = ""; AccountId = 0; InviteCode = ""; InviteeCount = 0;
            ServerId = 0; ServerName = ""; EquipmentDevourParty.Reset(); ResumeToken = ""; ZoneHost = ""; ZonePort = 0; UdpPort = 0;
        }
    }
}
