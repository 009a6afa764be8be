/*
 * Provides several World Boss pieces: an animated map marker, a seeded round state machine for the
 * boss's shield and action order, a serializable snapshot of that state, and a roaming merchant
 * NPC. The merchant is spawned or removed by repeated Tick calls and sells items through choice
 * panels that call the online service. It also includes a camera-sharing lease system and a
 * one-shot audio helper. BeginRound must run before Hit accepts any attack. The merchant and
 * camera code keep shared static state, so each merchant or camera group exists at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossMapMarker : MonoBehaviour
    {
        SpriteRenderer mark;
        Sprite[] frames;

        /// <summary>
        /// Calling this again on the same object does nothing. Otherwise it adds a child sparkle
        /// sprite scaled to 0.7 at z -0.15, drawn at sorting order 45, and shows the first frame
        /// straight away.
        /// </summary>
        public static void Attach(GameObject target)
        {
            if (target.GetComponent<WorldBossMapMarker>() != null) return;
            var component = target.AddComponent<WorldBossMapMarker>();
            // Frames play in the order of their sprite names, not the order LoadAll returns them.
            // If no sprites are found, the marker stays blank and Update skips it.
            component.frames = Resources.LoadAll<Sprite>("Image/StarPoint").OrderBy(s => s.name).ToArray();
            var ground = new GameObject("GroundSparkle", typeof(SpriteRenderer));
            ground.transform.SetParent(target.transform, false);
            ground.transform.localPosition = new Vector3(0, 0, -0.15f);
            component.mark = ground.GetComponent<SpriteRenderer>();
            component.mark.sortingOrder = 45;
            ground.transform.localScale = Vector3.one * 0.7f;
            if (component.frames.Length > 0) component.mark.sprite = component.frames[0];
        }

        void Update()
        {
            if (mark != null && frames != null && frames.Length > 0)
            {
                // Plays 8 frames per second on unscaled time, so it still animates while the game
                // is paused by time scale. For example, at t=1.3 with 6 frames, (int)10.4 % 6
                // gives frame 4. Alpha swings between 0.6 and 1.0.
                mark.sprite = frames[(int)(Time.unscaledTime * 8f) % frames.Length];
                mark.color = new Color(1, 1, 0.75f, 0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 5f));
            }
        }
    }

    public sealed class WorldBossMechanics
    {
        public const int MaxRounds = 10;
        public readonly int RoundLimit;
        public int Round { get; private set; }
        public int Shield { get; private set; }
        public AttackProperty Property { get; private set; }
        /// <summary>
        /// Holds a permutation of 0..3 that BeginRound reshuffles.
        /// </summary>
        public int[] Actions { get; private set; } = new[] { 0, 1, 2, 3 };
        /// <summary>
        /// Both Disabled and Frozen map a key to the round number its effect lasts until.
        /// </summary>
        public readonly Dictionary<string, int> Disabled = new Dictionary<string, int>();
        public readonly Dictionary<string, int> Frozen = new Dictionary<string, int>();
        readonly System.Random random;
        public WorldBossRoundBenefits Benefits { get; private set; }

        /// <summary>
        /// One seed drives both the property and shuffle draws and the benefits, so a given seed
        /// and call sequence repeats exactly. A roundLimit of 0 means rounds have no upper cap.
        /// </summary>
        public WorldBossMechanics(int seed, int roundLimit = MaxRounds)
        {
            if (roundLimit < 0) throw new ArgumentOutOfRangeException(nameof(roundLimit));
            RoundLimit = roundLimit;
            random = new System.Random(seed);
            Benefits = new WorldBossRoundBenefits(seed);
        }

        public bool BeginRound(int round)
        {
            // Rounds must strictly increase, but gaps are allowed (Round 2 then BeginRound(5)
            // succeeds). With a limit of 10, round 11 is refused. Each new round resets the shield
            // to 1.
            if (round <= Round || (RoundLimit > 0 && round > RoundLimit)) return false;
            Benefits.BeginRound(round);
            Round = round;
            Shield = 1;
            // Next(1, 7) returns a value from 1 to 6, which becomes the property that can break
            // this round's shield.
            Property = (AttackProperty)random.Next(1, 7);
            // A key frozen in round 3 stores 4 and is dropped here when round 4 begins.
            foreach (string id in Frozen.Where(x => x.Value <= round).Select(x => x.Key).ToArray()) Frozen.Remove(id);
            Actions = new[] { 0, 1, 2, 3 };
            // With i at 3 and then 2, and j drawn from 1..i, this is a Fisher-Yates shuffle over
            // slots 1 to 3 only. Actions[0] always stays 0.
            for (int i = 3; i > 1; i--)
            {
                int j = random.Next(1, i + 1);
                int k = Actions[i]; Actions[i] = Actions[j]; Actions[j] = k;
            }
            return true;
        }

        /// <summary>
        /// The kind codes are: 4 means rejected (no round started, negative damage, not a tank
        /// attack, or null command). While the shield is up, 5 is a miss, 2 is a Normal or
        /// mismatched property, and 1 is a matching property that breaks the shield for zero
        /// damage. Once the shield is down, 5 is a miss and 3 passes the full damage through. Only
        /// kind 3 returns a nonzero value.
        /// </summary>
        public int Hit(int damage, AttackProperty property, bool tankAttack, object command, out int kind, bool miss = false)
        {
            if (Round < 1 || damage < 0 || !tankAttack || command == null) { kind = 4; return 0; }
            if (Shield > 0)
            {
                if (miss) { kind = 5; return 0; }
                if (property == AttackProperty.Normal || property != Property) { kind = 2; return 0; }
                kind = 1; Shield = 0; return 0;
            }
            if (miss) { kind = 5; return 0; }
            kind = 3; return damage;
        }

        /// <summary>
        /// Disable in round 3 stores 4, so IsDisabled stays true through round 4. EndPlayerPhase in
        /// round 3 keeps the entry (4 &gt; 3), and EndPlayerPhase in round 4 removes it.
        /// </summary>
        public bool IsDisabled(string key) { return Disabled.TryGetValue(key, out int until) && until >= Round; }
        public void Disable(string key) { Disabled[key] = Round + 1; }
        /// <summary>
        /// Freezing in round 3 stores 4, so the key reads as frozen only until the round advances.
        /// Null or empty keys are never frozen.
        /// </summary>
        public bool IsFrozen(string key) { return !string.IsNullOrEmpty(key) && Frozen.TryGetValue(key, out int until) && Round < until; }
        public void Freeze(string key) { if (!string.IsNullOrEmpty(key)) Frozen[key] = Round + 1; }

        public void EndPlayerPhase()
        {
            foreach (string id in Disabled.Where(x => x.Value <= Round).Select(x => x.Key).ToArray()) Disabled.Remove(id);
        }

        /// <summary>
        /// After this call, every hit skips the shield logic until the next BeginRound.
        /// </summary>
        public void EndRound() { Shield = 0; Benefits.EndRound(); }
        /// <summary>
        /// Sets the round, shield and property directly, skipping BeginRound's checks and random
        /// draws. Any positive shield becomes 1. Actions, the two dictionaries and the random
        /// sequence are left untouched.
        /// </summary>
        internal void Restore(int round, int shield, AttackProperty property)
        {
            Round = round;
            Shield = shield > 0 ? 1 : 0;
            Property = property;
        }

        /// <summary>
        /// Only the ids listed below return true; any other id, including null, falls to default
        /// and returns false.
        /// </summary>
        public static bool IsNegative(string id)
        {
            switch (id)
            {
                case "ranshao":
                case "bingdong":
                case "sleep":
                case "beituxi":
                case "ningsong":
                case "zhongGangdan":
                case "zhongtiedan":
                case "hitDown":
                case "saniao":
                case "maxieerxutuo":
                case "liuxue":
                    return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Uses only plain fields and arrays, a shape Unity's serializer can store, unlike the
    /// Dictionary fields of WorldBossMechanics.
    /// </summary>
    [Serializable]
    public sealed class WbMechanicFrame
    {
        public string sessionId; public int round, shield, property;
        public int benefitKind, benefitPhase, benefitRevision, benefitRecoveryRound;
        public string benefitBreaker, benefitExtraActor; public bool benefitBarrage;
        public WbBenefitRecovery[] benefitRecovery;
        public string[] slots; public int[] until; public string[] frozen; public int[] freezeUntil;
    }

    public sealed class WorldBossMerchantArt: ScriptableObject
    {
        public Sprite[] front,left,right;
        public bool Ready { get { return HasFourFrames(front) && HasFourFrames(left) && HasFourFrames(right); } }
        /// <summary>
        /// A direction counts as ready only with exactly four frames and none of them null.
        /// </summary>
        static bool HasFourFrames(Sprite[] frames)
        {
            if (frames == null || frames.Length != 4) return false;
            foreach (var sprite in frames) if (sprite == null) return false;
            return true;
        }
    }

    public sealed class WorldBossMerchantIdle: MonoBehaviour
    {
        WorldBossMerchantArt art; SpriteRenderer image;
        public void Configure(WorldBossMerchantArt value) { art=value; image=GetComponent<SpriteRenderer>(); }
        /// <summary>
        /// Turns to a new facing every 3 seconds of scaled time, cycling through front, left,
        /// front, right. Frames advance at 4 per second. For example, at t=10 the facing index is
        /// floor(3.33)=3, which is right, and the frame is 40 % 4 = 0.
        /// </summary>
        void LateUpdate()
        {
            if (image == null || art == null || !art.Ready) return;
            int direction=Mathf.FloorToInt(Time.time/3f)%4;
            var frames=direction==0?art.front:direction==1?art.left:direction==3?art.right:art.front;
            image.sprite=frames[Mathf.FloorToInt(Time.time*4f)%frames.Length];
        }
    }

    [Serializable]
    public sealed class WbMerchant
    {
        public string mapId, stockScope;
        public int x, y, sonicLeft, shenbaoLeft, refreshHour;
    }

    public sealed class WorldBossMerchantScene: MonoBehaviour, I_Event
    {
        /// <summary>
        /// These are static, so at most one merchant exists at a time no matter how many Tick calls
        /// run.
        /// </summary>
        static GameObject current;
        static string pointKey;
        static ActorMoveSpriteSO movement;
        WorldBossOnlineServices service;

        /// <summary>
        /// Meant to run repeatedly. The key has the form "mapId:x:y", so a merchant that moves or
        /// changes map is destroyed first and rebuilt on a later call.
        /// </summary>
        public static void Tick(WorldBossOnlineServices service)
        {
            var game=GameManager.GetInstance();
            var data=service?.Energy?.merchant;
            bool wanted=service!=null&&service.Live&&service.ActivityRulesReady&&data!=null&&game!=null&&game.player!=null&&
                data.mapId==game.activeGameSceneId;
            string key=wanted?data.mapId+":"+data.x+":"+data.y:null;
            if (current!=null&&(!wanted||key!=pointKey)) { UnityEngine.Object.Destroy(current); current=null; pointKey=null; }
            // An existing merchant stays during battles or pauses; only spawning a new one waits.
            if (!wanted||current!=null||game.BattleSceneBusy()||game.isPause) return;
            var map=game.gameSceneRoot.transform.Find(data.mapId);
            var art=Resources.Load<WorldBossMerchantArt>("WorldBoss/Merchant/Art");
            if (map==null||art==null||!art.Ready) return;
            // Adding .5 places the merchant at the centre of its tile, in front at z -1.
            Vector3 position=map.TransformPoint(new Vector3(data.x+.5f,data.y+.5f,-1));
            // If the tile is not walkable, current stays null and the next Tick tries again.
            if (!WorldBossPreludeScene.Walkable(map,position,null,false)) return;
            current=new("云游商人"); current.transform.SetParent(map,true); current.transform.position=position; current.layer=7; current.tag="Npc";
            var body=new GameObject("Image",typeof(SpriteRenderer)); body.transform.SetParent(current.transform,false);
            body.GetComponent<SpriteRenderer>().sprite=art.front[0];
            body.AddComponent<WorldBossMerchantIdle>().Configure(art);
            // The movement asset is built once from the first art loaded and then shared. Up and
            // down both use the front frames.
            if (movement==null)
            {
                movement=ScriptableObject.CreateInstance<ActorMoveSpriteSO>();
                movement.spriteArrDown=art.front;
                movement.spriteArrUp=art.front;
                movement.spriteArrLeft=art.left;
                movement.spriteArrRight=art.right;
            }
            var speaker=current.AddComponent<NpcControl>();
            // Automatic positioning and sprite switching are turned off so WorldBossMerchantIdle
            // alone drives the frames.
            speaker.spriteArr=movement; speaker.enableAutoPos=speaker.enableAutoChangeSprite=false; speaker.facePlayerOnTalk=false; speaker.talkName="云游商人";
            current.AddComponent<BoxCollider2D>().size=new Vector2(.65f,.65f);
            var scene=current.AddComponent<WorldBossMerchantScene>(); scene.service=service; pointKey=key;
        }

        /// <summary>
        /// Pauses the game and shows the shop. Only the return option closes both panels, unpauses
        /// the game and invokes done. The ammo option, when available, is inserted at index 2, just
        /// above return.
        /// </summary>
        public void ExcuteEvent(UnityAction done)
        {
            if (service==null||!service.Live) { done?.Invoke(); return; }
            var game=GameManager.GetInstance(); if (game!=null) game.isPause=true;
            var choices=new List<ChoiceItem>{
                new("肾宝 · 10钻",()=>Buy("shenbao")),
                new("声波喇叭 · 2800金币",()=>Buy("tb_wb_sonic")),
                new("返回",()=>{ ChoicePanel.GetInstance().Close(); AsidePanel.GetInstance().Close(); if(game!=null)game.isPause=false; done?.Invoke(); }) };
            if (!service.Energy.campaignEnded&&service.Energy.ammoUnlocked) choices.Insert(2,new("破影弹 · 3钻",()=>WorldBossPoyingWallet.Open(false)));
            ChoicePanel.GetInstance().Open(choices);
            AsidePanel.GetInstance().Open("每天凌晨3点补货并更换位置。\n肾宝剩余："+service.Energy.merchant.shenbaoLeft+"\n声波喇叭剩余："+service.Energy.merchant.sonicLeft,()=>{},()=>{},false);
        }

        /// <summary>
        /// Asks for confirmation. Choosing back rebuilds the main shop menu with no completion
        /// callback.
        /// </summary>
        void Buy(string item)
        {
            var panel=ChoicePanel.GetInstance();
            panel.Open(new List<ChoiceItem>{new("确认购买",()=>Purchase(item)),new("返回",()=>ExcuteEvent(null))});
            AsidePanel.GetInstance().OpenImmediate(item=="shenbao"?"花费10钻石购买肾宝？":"花费2800金币购买声波喇叭？");
        }

        /// <summary>
        /// Does nothing while a request is already running. Errors are caught here because async
        /// void would otherwise let them escape. The game is unpaused only when the service is
        /// gone; otherwise it stays paused for the shop.
        /// </summary>
        async void Purchase(string item)
        {
            if (service==null||!service.Live||service.Working) return;
            ChoicePanel.GetInstance().Close();
            try { await service.TestAction("buy", "", 0, 0, item); if (service.Live) WorldBossPreludeScene.Message(service.Message); }
            catch (Exception error) { if (service.Live) WorldBossPreludeScene.Message(error.GetBaseException().Message); }
            finally { if (service==null||!service.Live) { var game=GameManager.GetInstance(); if(game!=null)game.isPause=false; } }
        }
    }

    /// <summary>
    /// All leases on the same camera share one group. The first lease records the camera's original
    /// position and, for the battle camera, starts the nuclear surface effect. Only the earliest
    /// lease still held can move the camera. Disposing the last lease restores the camera position,
    /// ends the surface effect and removes the group.
    /// </summary>
    public static class WorldBossNuclearCamera
    {
        static readonly Dictionary<Camera,Group> active=new Dictionary<Camera,Group>();

        public static Lease Acquire(MonoBehaviour owner,Camera camera,float targetX)
        {
            if (camera==null) return null;
            Group group;
            if (!active.TryGetValue(camera,out group)) {
                var original=camera.transform.localPosition;
                group=new Group { camera=camera, original=original, centered=original };
                var battle=BattleManager.GetInstance();
                if (battle!=null&&battle.battleCamera==camera) group.surface=WorldBossNuclearSurface.Begin(battle);
                active[camera]=group;
            }
            return Lease.Create(group);
        }

        internal sealed class Group
        {
            public Camera camera;
            public WorldBossNuclearSurface surface;
            public Vector3 original;
            public Vector3 centered;
            public readonly List<WorldBossNuclearCamera.Lease> leases=new();
        }

        public sealed class Lease : IDisposable
        {
            Group group;
            /// <summary>
            /// The constructor is internal so that only Create makes leases, which keeps every
            /// lease registered in its group.
            /// </summary>
            internal Lease() { }
            public Vector3 Original{get{return group==null?Vector3.zero:group.original;}}
            public Vector3 Centered{get{return group==null?Vector3.zero:group.centered;}}
            public bool Sole{get{return group!=null&&group.leases.Count==1;}}
            /// <summary>
            /// Calls from any lease other than the first are ignored, so two effects never fight
            /// over the camera.
            /// </summary>
            public void Apply(Vector3 value)
            {
                if (group?.camera!=null&&group.leases.Count>0&&group.leases[0]==this) group.camera.transform.localPosition=value;
            }
            public void Dispose()
            {
                // Clearing group before the rest of the work makes a second Dispose a no-op.
                if (group==null) return;
                var value=group;
                group=null;
                value.leases.Remove(this);
                if (value.leases.Count>0) return;
                if (value.camera!=null) value.camera.transform.localPosition=value.original;
                value.surface?.End();
                WorldBossNuclearCamera.active.Remove(value.camera);
            }
            internal static Lease Create(Group group)
            {
                var lease=new Lease { group=group };
                group.leases.Add(lease);
                return lease;
            }
        }
    }

    public static class WorldBossNuclearAudio
    {
        /// <summary>
        /// Gain is clamped to the range 0 to 1. Nothing plays without a clip or an active, enabled
        /// sound-effect source.
        /// </summary>
        public static void Play(AudioClip clip,float gain)
        {
            var source=AudioSEManager.GetInstance()?.GetComponent<AudioSource>();
            if (clip!=null&&source!=null&&source.isActiveAndEnabled) source.PlayOneShot(clip,Mathf.Clamp01(gain));
        }
    }
}
