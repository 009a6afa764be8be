#if DEBUG && !DISABLE_ILRUNTIME_DEBUG
using AutoList = System.Collections.Generic.List<object>;
#else
using AutoList = ILRuntime.Other.UncheckedList<object>;
#endif
namespace ILRuntime.Runtime.Generated
{
    unsafe class CLRBindings
    {
        /// <summary>
        /// Registers the CLR binding initializer before the first scene loads
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        static private void RegisterBindingAction()
        {
            ILRuntime.Runtime.CLRBinding.CLRBindingUtils.RegisterBindingAction(Initialize);

        }

        /// <summary>
        /// Initialize the CLR binding, please invoke this AFTER CLR Redirection registration
        /// </summary>
        public static void Initialize(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            UnityEngine_Object_Binding.Register(app);
            UnityEngine_Canvas_Binding.Register(app);
            UnityEngine_Input_Binding.Register(app);
            AsidePanel_Binding.Register(app);
            TorsaVia_NetMsg_Binding.Register(app);
            TorsaVia_NetSession_Binding.Register(app);
            LoginPanel_Binding.Register(app);
            TeamBattleClient_Binding.Register(app);
            RuntimeTuning_Binding.Register(app);
            SavePlayer_Binding.Register(app);
            ItemInstance_Binding.Register(app);
            DataUtil_Binding.Register(app);
            ServerBattleDropClient_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossBattle_Binding.Register(app);
            BattleParam_Binding.Register(app);
            GameManager_Binding.Register(app);
            CanvasManager_Binding.Register(app);
            UnityEngine_Camera_Binding.Register(app);
            BattlePushMsg_Binding.Register(app);
            ChatItemClick_Binding.Register(app);
            ItemMenuPanel_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossEpilogueClient_Binding.Register(app);
            TorsaVia_WorldBoss_CreatorSquareScene_Binding.Register(app);
            TorsaVia_WorldBoss_WbEpilogue_Binding.Register(app);
            UnityEngine_BoxCollider2D_Binding.Register(app);
            UnityEngine_GridLayout_Binding.Register(app);
            Battler_Binding.Register(app);
            ActorNameLookup_Binding.Register(app);
            TMPro_TextMeshProUGUI_Binding.Register(app);
            ActorSelectPanel_Binding.Register(app);
            BattleTuning_Binding.Register(app);
            TeamMemberDto_Binding.Register(app);
            HotRes_Binding.Register(app);
            EnemyConfig_Binding.Register(app);
            GameTujianPanel_Binding.Register(app);
            System_Xml_XmlReader_Binding.Register(app);
            LegendComposePanel_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossActivityGuide_Binding.Register(app);
            TankStat_Binding.Register(app);
            TorsaVia_CloudSaveManager_Binding.Register(app);
            AttackProperty_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossOnlineServices_Binding.Register(app);
            TorsaVia_WorldBoss_WbEnergy_Binding.Register(app);
            TorsaVia_WorldBoss_DzBagItem_Binding.Register(app);
            FriendApplyReq_Binding.Register(app);
            FriendHandleReq_Binding.Register(app);
            FriendPushMsg_Binding.Register(app);
            FriendDto_Binding.Register(app);
            FriendListResult_Binding.Register(app);
            ButtonExtension_Binding.Register(app);
            ActorStat_Binding.Register(app);
            TorsaVia_SaveSigner_Binding.Register(app);
            MailListReq_Binding.Register(app);
            MailOpReq_Binding.Register(app);
            MailClaimAllReq_Binding.Register(app);
            MailDto_Binding.Register(app);
            MailPushMsg_Binding.Register(app);
            MailListResult_Binding.Register(app);
            MailClaimResult_Binding.Register(app);
            MarketItemDto_Binding.Register(app);
            MarketListReq_Binding.Register(app);
            TorsaVia_EconomyAuthorityClient_Binding.Register(app);
            TorsaVia_SaveCodec_Binding.Register(app);
            EquipmentIdAdopter_Binding.Register(app);
            StoryHelper_Binding.Register(app);
            BlackPanel_Binding.Register(app);
            TeleportPanel_Binding.Register(app);
            UnityEngine_Physics2D_Binding.Register(app);
            EnemyGetItem_Binding.Register(app);
            TorsaVia_SetDisplayNameReq_Binding.Register(app);
            SameScreenAgent_Binding.Register(app);
            TorsaVia_ServerConfig_Binding.Register(app);
            TorsaVia_WorldBoss_WbSkinLotteryState_Binding.Register(app);
            TorsaVia_WorldBoss_WbSkinLotteryResult_Binding.Register(app);
            TeamInviteReq_Binding.Register(app);
            TeamRespondReq_Binding.Register(app);
            TeamStateResult_Binding.Register(app);
            TeamPushMsg_Binding.Register(app);
            TeamRules_Binding.Register(app);
            ActorConfig_Binding.Register(app);
            YierLayout_Binding.Register(app);
            YierInteraction_Binding.Register(app);
            GameSceneControl_Binding.Register(app);
            AreaConfig_Binding.Register(app);
            YierActor_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossPreludeSettings_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossTreasure_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossActivityRewards_Binding.Register(app);
            TorsaVia_WorldBoss_WbAttackEffect_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossRequestJournal_Binding.Register(app);
            TorsaVia_WorldBoss_WbJournalState_Binding.Register(app);
            TorsaVia_WorldBoss_WbPendingMutation_Binding.Register(app);
            TorsaVia_WorldBoss_WbException_Binding.Register(app);
            TorsaVia_SaveArchiveReq_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossPreludeScene_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossFailureEffects_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossClient_Binding.Register(app);
            TorsaVia_WorldBoss_WbMarkers_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossTrueBodyScene_Binding.Register(app);
            TorsaVia_WorldBoss_WbActivity_Binding.Register(app);
            TorsaVia_WorldBoss_WbEnergyShadows_Binding.Register(app);
            TorsaVia_WorldBoss_WbEnergyShadow_Binding.Register(app);
            TorsaVia_WorldBoss_WbEnergyHidden_Binding.Register(app);
            TorsaVia_WorldBoss_WbEpilogueResult_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossSettlementView_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossPreludeNetwork_Binding.Register(app);
            TorsaVia_WorldBoss_DzProgress_Binding.Register(app);
            TorsaVia_WorldBoss_WbTestReceipt_Binding.Register(app);
            TorsaVia_WorldBoss_WbChest_Binding.Register(app);
            TorsaVia_WorldBoss_WorldBossPicturePanel_Binding.Register(app);
            StoryDto_Binding.Register(app);
            StoryChoiceDto_Binding.Register(app);
            StoryActionDto_Binding.Register(app);
            Event_JointTeam_Binding.Register(app);
            AudioSEManager_Binding.Register(app);
            GetnamePanel_Binding.Register(app);
            ServerSelectLogic_Binding.Register(app);
        }

        /// <summary>
        /// Release the CLR binding, please invoke this BEFORE ILRuntime Appdomain destroy
        /// </summary>
        static public void Shutdown(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
        }
    }
}
