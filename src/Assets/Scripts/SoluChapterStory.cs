/*
 * Runs the scripted talk, shop, travel and boss-battle events of one town chapter. TryTalk picks a
 * handler from the map id and event id. Handlers chain dialog through Say, Choice and Bar, which
 * pause the game while panels are open and pass control forward through callbacks. Server-side
 * steps go through SoluChapterClient.Act, and Refresh then shows or hides map actors from save and
 * client flags. The static busy and talkingMap fields let one dialog sequence run at a time, and
 * Cancel can clear them. ConfigureBattle hooks win handlers so that the map is refreshed after a
 * chapter battle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

public static class SoluChapterStory
{
    /// <summary>
    /// Set while a Say sequence runs. A second Say started meanwhile shows nothing and only invokes
    /// its finish. It is cleared when a sequence ends, when its map goes inactive, or by Cancel.
    /// </summary>
    private static bool busy;
    /// <summary>
    /// Map that owns the running sequence. Cancel acts only when it is given this same map.
    /// </summary>
    private static YierTownMap talkingMap;

    /// <summary>
    /// Reads the event stat from the local save and returns 0 when there is no save player. Kill,
    /// chest and bounty keys are read through SoluChapterClient.Flag instead.
    /// </summary>
    public static int Flag(string key)
    {
        SavePlayer p = SaveManager.GetSavePlayer();
        return p != null ? p.GetEventStat(key) : 0;
    }

    public static bool Local => false;

    /// <summary>
    /// Lets the map's runtime component refresh actors first, then applies per-map overrides. For
    /// example, on map 168 with the crocodile killed and the car not yet claimed, actor 4 is hidden
    /// while actors 6 and 7 are shown.
    /// </summary>
    public static void Refresh(YierTownMap map, int mid)
    {
        SoluChapterRuntime runtime = map.GetComponent<SoluChapterRuntime>();
        if (runtime != null)
        {
            runtime.RefreshActors();
        }
        if (mid == 163)
        {
            GameObject varu = map.GetActor("solu-163-8");
            // Once varu is recorded as killed, the actor is parked at a fixed local position.
            if (varu != null && SoluChapterClient.Flag("kill:varu") > 0)
            {
                varu.transform.localPosition = new Vector3(24.5f, -16.5f, 0f);
            }
            // The three henchmen stay visible only while varu can still be challenged.
            bool visible = SoluChapterClient.CanChallenge("varu");
            foreach (int id in new[] { 1, 2, 3 })
            {
                map.SetActorActive("solu-163-" + id, visible);
            }
        }
        if (mid == 169)
        {
            // Both conditions are required: the client must allow the crocodile challenge and the
            // local flag must be set.
            map.SetActorActive("solu-169-7", SoluChapterClient.CanChallenge("crocodile") && Flag("solu-var-317") > 0);
        }
        if (mid == 168)
        {
            map.SetActorActive("solu-168-4", SoluChapterClient.Flag("kill:crocodile") == 0);
            map.SetActorActive("solu-168-6", SoluChapterClient.Flag("kill:crocodile") > 0 && !SoluChapterClient.CarClaimComplete);
            map.SetActorActive("solu-168-7", !SoluChapterClient.CarClaimComplete);
        }
    }

    /// <summary>
    /// Does nothing when another map owns the dialog. Panels are closed and the game unpaused only
    /// when no battle scene is busy, so a running battle keeps its own pause state.
    /// </summary>
    public static void Cancel(YierTownMap map)
    {
        if (talkingMap != map)
        {
            return;
        }
        busy = false;
        talkingMap = null;
        GameManager gm = GameManager.GetInstance();
        if (gm != null && !gm.BattleSceneBusy())
        {
            AsidePanel.GetInstance().Close();
            ChoicePanel.GetInstance().Close();
            gm.isPause = false;
        }
    }

    /// <summary>
    /// Drops blank lines, then shows the rest one at a time. Reaching the end closes the panel,
    /// clears busy, unpauses, and calls next and then finish. With no usable lines this happens at
    /// once. If the call is refused because busy is set, only finish runs, so continuations placed
    /// in next are skipped.
    /// </summary>
    public static void Say(YierTownMap map, IEnumerable<string> lines, UnityAction next = null, UnityAction finish = null)
    {
        if (busy)
        {
            finish?.Invoke();
            return;
        }
        // Snapshot into an array so that the index at walks a fixed list.
        string[] text = lines.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
        int at = 0;

        busy = true;
        talkingMap = map;
        GameManager gm = GameManager.GetInstance();
        gm.isPause = true;

        void Next()
        {
            // If the map was destroyed or disabled mid-sequence, the lock is released and only
            // finish runs. The next callback is skipped.
            if (map == null || !map.isActiveAndEnabled)
            {
                busy = false;
                talkingMap = null;
                finish?.Invoke();
                return;
            }
            if (at >= text.Length)
            {
                AsidePanel.GetInstance().Close();
                busy = false;
                talkingMap = null;
                gm.isPause = false;
                next?.Invoke();
                finish?.Invoke();
                return;
            }

            // Next is handed to the panel as a callback, so each advance re-enters this local
            // function instead of looping.
            AsidePanel.GetInstance().Open(text[at++], () => { }, Next, true);
        }

        Next();
    }

    /// <summary>
    /// Shows the question through Say. Say unpauses when it ends, so the continuation pauses again
    /// before opening the two-item panel. The yes callback is invoked without a null check, and
    /// this path does not call finish, so yes must lead to finish itself.
    /// </summary>
    public static void Choice(YierTownMap map, string question, string yesLabel, UnityAction yes, UnityAction finish)
    {
        Say(map, new[] { question }, () =>
        {
            GameManager gm = GameManager.GetInstance();
            gm.isPause = true;
            ChoicePanel.GetInstance().Open(new List<ChoiceItem>
            {
                new ChoiceItem(yesLabel, () =>
                {
                    ChoicePanel.GetInstance().Close();
                    gm.isPause = false;
                    yes();
                }),
                new ChoiceItem("否", () =>
                {
                    ChoicePanel.GetInstance().Close();
                    gm.isPause = false;
                    finish?.Invoke();
                })
            });
        });
    }

    /// <summary>
    /// Runs three menus in turn: drink, then party member, then the payment checks. Without drinks,
    /// three default entries are used. For example, with 6 gold, picking the 7G drink shows the
    /// short-of-money line and deducts nothing.
    /// </summary>
    public static void Bar(YierTownMap map, UnityAction finish, IEnumerable<(string name, int gold)> drinks = null)
    {
        Say(map, new[] { "喝点什么？" }, () =>
        {
            GameManager gm = GameManager.GetInstance();
            gm.isPause = true;
            List<ChoiceItem> items = new List<ChoiceItem>();
            (string name, int gold)[] order = (drinks ?? new[]
            {
                ("葡萄酒", 5),
                ("老白干", 5),
                ("香槟", 7)
            }).ToArray();
            foreach ((string name, int gold) selected in order)
            {
                items.Add(new ChoiceItem($"{selected.name} {selected.gold}G", () =>
                {
                    ChoicePanel.GetInstance().Close();
                    gm.isPause = false;
                    Say(map, new[] { "谁喝了？" }, () =>
                    {
                        gm.isPause = true;
                        List<ChoiceItem> people = new List<ChoiceItem>();
                        // Builds one entry per actor in the current save, and each entry captures
                        // its own actor.
                        foreach (ActorStat actor in SaveManager.GetSavePlayer().actors)
                        {
                            ActorStat person = actor;
                            people.Add(new ChoiceItem(ActorNameLookup.Of(person.id), () =>
                            {
                                ChoicePanel.GetInstance().Close();
                                gm.isPause = false;
                                SavePlayer player = SaveManager.GetSavePlayer();
                                // The dead check comes before the gold check, so a dead member
                                // gets that message even when gold is also short.
                                if (person.hp <= 0)
                                {
                                    Say(map, new[] { "不要给死的家伙喝酒！" }, null, finish);
                                    return;
                                }
                                if (player.gold < selected.gold)
                                {
                                    Say(map, new[] { "钱不够啊，再来吧！" }, null, finish);
                                    return;
                                }

                                // Gold is deducted and saved at once. In online mode the
                                // checkpoint is also pushed to the cloud.
                                player.gold -= selected.gold;
                                StoryRuntime.SaveNow();
                                if (SaveManager.OnlineMode)
                                {
                                    CloudSaveManager.PushCheckpointNow();
                                }
                                Say(map, new[]
                                {
                                    "满以为能喝牛奶什么的。",
                                    $"{ActorNameLookup.Of(person.id)}喝了{selected.name}！",
                                    $"{ActorNameLookup.Of(person.id)}心情好些了。"
                                }, null, finish);
                            }));
                        }
                        // Cancel closes the menu and ends the interaction without any charge.
                        people.Add(new ChoiceItem("取消", () =>
                        {
                            ChoicePanel.GetInstance().Close();
                            gm.isPause = false;
                            finish?.Invoke();
                        }));
                        ChoicePanel.GetInstance().Open(people);
                    });
                }));
            }
            items.Add(new ChoiceItem("离开", () =>
            {
                ChoicePanel.GetInstance().Close();
                gm.isPause = false;
                finish?.Invoke();
            }));
            ChoicePanel.GetInstance().Open(items);
        });
    }

    public static void WugeGuide(YierTownMap map, UnityAction finish)
    {
        WugeVillageStory.Talk(map, "wuge-156-2", finish);
    }

    /// <summary>
    /// Returns true when it has taken the event and arranged for finish to be called, and false to
    /// let the caller handle it. Facility handlers are checked first and take priority over
    /// everything below.
    /// </summary>
    public static bool TryTalk(YierTownMap map, int mid, JToken evt, UnityAction finish)
    {
        // The event must carry an integer "id".
        int eid = (int)evt["id"];
        if (SoluChapterFacilities.Talk(map, mid, eid, finish))
        {
            return true;
        }
        if (mid == 172 && eid == 5)
        {
            finish?.Invoke();
            return true;
        }
        if (mid == 181 && eid == 4)
        {
            Say(map, new[] { "请走开！", "我在工作别捣乱！" }, null, finish);
            return true;
        }
        if (mid == 181 && eid == 9)
        {
            Bar(map, finish);
            return true;
        }
        if (mid == 163 && eid >= 1 && eid <= 3)
        {
            // Until the client is ready, it only refreshes and ends the talk, so the player has to
            // talk again.
            if (!SoluChapterClient.Ready)
            {
                SoluChapterClient.Refresh(map, ok => finish?.Invoke());
                return true;
            }
            if (!SoluChapterClient.CanChallenge("varu"))
            {
                finish?.Invoke();
                return true;
            }
            // The text depends on which henchman is spoken to. Henchman 2 also checks local flag
            // 305.
            string[] intro = eid == 1 ? new[] { "要比试一下吗？" }
                : eid == 2 ? Flag("solu-var-305") > 0 ? new[] { "踩上地雷也没炸死你？" } : new[] { "绕着地雷走！" }
                : new[] { "你这个家伙。", "要命的话快给我滚。" };
            Say(map, intro, () =>
            {
                // After a successful action, the boss battle opens only when all three henchman
                // flags are set. For example, with henchmen 1 and 3 beaten, it just finishes.
                SoluChapterClient.Act(map, "henchman-" + eid, ok =>
                {
                    if (!ok)
                    {
                        finish?.Invoke();
                        return;
                    }
                    if (new[] { 1, 2, 3 }.All(i => Flag("solu-henchman-" + i) > 0))
                    {
                        SoluChapterPresentation.For(map).Varu(() => BeginBattle(map, "EG_SOLU_VARU", finish));
                    }
                    else
                    {
                        finish?.Invoke();
                    }
                });
            });
            return true;
        }
        // && binds tighter than ||, so this matches event 8 on map 163 or event 3 on map 164.
        // Crossing from 163 needs varu killed, while the return trip from 164 is always offered.
        if (mid == 163 && eid == 8 || mid == 164 && eid == 3)
        {
            if (mid == 163 && SoluChapterClient.Flag("kill:varu") == 0)
            {
                Say(map, new[] { "赏金杀手多管闲事。" }, null, finish);
                return true;
            }
            Choice(map, mid == 163 ? "前往对岸？" : "返回无歌村？", "是", () =>
            {
                SoluChapterPresentation.For(map).Sail(mid, mid == 163 ? "无歌村对岸码头" : "无歌村码头", mid == 163 ? "entry" : "boat-arrival", finish);
            }, finish);
            return true;
        }
        if (mid == 168)
        {
            if (eid == 10 || eid == 11)
            {
                GameManager.GetInstance().OnTP("索鲁镇租车店", "town-arrival", true);
                finish?.Invoke();
                return true;
            }
        }
        if (mid == 168)
        {
            // Sewer hatches. If anyone is riding a tank, everyone dismounts first and the teleport
            // is deferred to the coroutine.
            if (eid == 2 || eid == 3)
            {
                GameManager gm = GameManager.GetInstance();
                string anchor = eid == 2 ? "west-hatch" : "east-hatch";
                if (SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
                {
                    gm.DoAllActorDownTank();
                    gm.StartCoroutine(EnterSewerAfterDismount(gm, anchor, finish));
                }
                else
                {
                    gm.OnTP("索鲁镇下水道", anchor, true);
                    finish?.Invoke();
                }
                return true;
            }
        }
        if (mid == 169 && eid == 4)
        {
            // On a successful pump action, the player teleports to an anchor on the same map id so
            // that the map reloads.
            Choice(map, "启动排水泵吗？", "是", () => SoluChapterClient.Act(map, "pump", ok =>
            {
                if (ok)
                {
                    GameManager.GetInstance().OnTP(map.Layout.mapId, "pump-return", true);
                }
                finish?.Invoke();
            }), finish);
            return true;
        }
        if (mid == 169 && eid == 7)
        {
            if (!SoluChapterClient.CanChallenge("crocodile"))
            {
                finish?.Invoke();
                return true;
            }
            Say(map, new[] { "……" }, () => BeginBattle(map, "EG_SOLU_CROCODILE", finish));
            return true;
        }
        if (mid == 168 && eid == 4)
        {
            // Yes leads to the request action, and no leads to a refusal line. Each branch ends in
            // finish.
            Choice(map, "你想要这辆装甲车吗？", "是", () => Say(map, new[] { "好！给你吧，不过得帮我干掉下水道里得怪物。" }, () => SoluChapterClient.Act(map, "car-request", ok => finish?.Invoke())), () => Say(map, new[] { "要不然就不给你了。" }, null, finish));
            return true;
        }
        if (mid == 168 && eid == 7)
        {
            Say(map, new[] { "发现了TAN。", "请先向车主领取战车。" }, null, finish);
            return true;
        }
        if (mid == 168 && eid == 6)
        {
            if (SoluChapterClient.Flag("kill:crocodile") == 0)
            {
                Say(map, new[] { "得帮我干掉下水道里得怪物。" }, null, finish);
                return true;
            }
            if (SoluChapterClient.CarClaimComplete)
            {
                finish?.Invoke();
                return true;
            }
            // Plays the claim presentation, then the server action. On success it re-applies
            // Refresh and teleports in place to reload the scene. On failure the car-owner actor
            // is restored.
            Say(map, new[] { "什么？你把那条异形鳄干掉了？", "请收下这辆战车吧！" }, () => SoluChapterPresentation.For(map).Claim(() => SoluChapterClient.Act(map, "car-claim", ok =>
            {
                if (ok)
                {
                    Refresh(map, mid);
                    GameManager.GetInstance().OnTPSameScene(GameManager.GetInstance().player.transform.position);
                }
                else
                {
                    SoluChapterPresentation.For(map).RestoreActor(6, 168);
                }
                finish?.Invoke();
            })));
            return true;
        }
        if (mid == 169 && (eid == 6 || eid == 8))
        {
            // A chest already opened per the client flag shows an empty search instead.
            if (SoluChapterClient.Flag("chest-" + eid) > 0)
            {
                Say(map, new[] { "检查脚下……", "但什么都没有发现。" }, null, finish);
                return true;
            }
            Say(map, new[] { eid == 6 ? "打开木箱发现了眼镜！" : "发现了铁靴！" }, () => SoluChapterPresentation.For(map).Chest(eid, () => SoluChapterClient.Act(map, "chest-" + eid, ok => finish?.Invoke())));
            return true;
        }
        if ((mid == 172 && eid == 7) || (mid == 181 && (eid == 11 || eid == 12)))
        {
            // The claim choice appears only after the boss is killed and before the bounty is
            // claimed. Otherwise the board text is shown.
            if (SoluChapterClient.Flag("kill:mystery") > 0 && SoluChapterClient.Flag("bounty-claim") == 0)
            {
                Choice(map, "神秘人已被击败。领取赏金20钻石？", "领取", () => SoluChapterClient.Act(map, "bounty-claim", ok =>
                {
                    if (ok)
                    {
                        Say(map, new[] { "赏金20钻石收好了！" }, null, finish);
                        return;
                    }
                    finish?.Invoke();
                }), finish);
            }
            else
            {
                Say(map, new[]
                {
                    "赏金首：神秘人",
                    "赏金：20钻石",
                    SoluChapterClient.Flag("bounty-claim") > 0 ? "赏金已领取。" : "传闻神秘人在有裂缝的树丛中偶尔会出没。"
                }, null, finish);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Waits 0.2 s of real time, unaffected by timeScale, so the dismount can complete. It
    /// teleports only if nobody is still on a tank, and calls finish either way.
    /// </summary>
    private static IEnumerator EnterSewerAfterDismount(GameManager gm, string anchor, UnityAction finish)
    {
        yield return new WaitForSecondsRealtime(0.2f);
        if (gm != null && SaveManager.GetSavePlayer().GetOnTankHumanNum() == 0)
        {
            gm.OnTP("索鲁镇下水道", anchor, true);
        }
        finish?.Invoke();
    }

    /// <summary>
    /// An unknown group just finishes. Online, the client state is refreshed and the boss is
    /// re-checked before launching.
    /// </summary>
    private static void BeginBattle(YierTownMap map, string group, UnityAction finish)
    {
        SoluGroupDefinition g = SoluChapterContent.DefinitionOf(group);
        if (g == null)
        {
            finish?.Invoke();
            return;
        }
        if (SoluChapterClient.Online)
        {
            SoluChapterClient.Refresh(map, ok =>
            {
                if (ok && SoluChapterClient.CanChallenge(g.bossKey))
                {
                    Launch();
                }
                else
                {
                    finish?.Invoke();
                }
            });
            return;
        }
        Launch();

        // Skips starting a battle if one is already busy. finish is called right after the battle
        // request, not when the battle ends.
        void Launch()
        {
            GameManager gm = GameManager.GetInstance();
            if (!gm.BattleSceneBusy())
            {
                gm.OnBattleForEnemyGroup(SoluChapterContent.Group(group));
            }
            finish?.Invoke();
        }
    }

    /// <summary>
    /// Groups outside the chapter prefix pass through as true. An unknown chapter group, or a boss
    /// that cannot be challenged outside remote sync mode, returns false.
    /// </summary>
    public static bool ConfigureBattle(GameObject group)
    {
        if (group == null || !group.name.StartsWith("EG_SOLU_", System.StringComparison.Ordinal))
        {
            return true;
        }
        SoluGroupDefinition g = SoluChapterContent.DefinitionOf(group.name);
        if (g == null)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(g.bossKey) && !TeamBattleClient.RemoteSyncMode && !SoluChapterClient.CanChallenge(g.bossKey))
        {
            return false;
        }
        string id = group.name;
        // The group name is captured so the win handler grants offline drops for this group, and
        // only when not online.
        BattleParam.onWinBattleAction += () => { if (!SoluChapterClient.Online) SoluChapterContent.GrantOfflineDrops(id); };
        // After the scene change it finds the map and refreshes the client. It then re-runs
        // Refresh with the runtime's sourceId, or falls back to the village refresh when no
        // runtime component exists.
        BattleParam.onWinBattleActionAfterChangeScene += () =>
        {
            YierTownMap map = Object.FindObjectOfType<YierTownMap>();
            if (map != null)
            {
                SoluChapterRuntime runtime = map.GetComponent<SoluChapterRuntime>();
                if (runtime != null)
                {
                    SoluChapterClient.Refresh(map, ok => Refresh(map, runtime.sourceId));
                }
                else
                {
                    WugeVillageStory.RefreshLocal(map);
                }
            }
        };
        // Assigned on every call, so escape is banned for the two bosses and re-allowed for other
        // chapter groups.
        BattleParam.banEscape = g.bossKey == "varu" || g.bossKey == "crocodile";
        return true;
    }

    /// <summary>
    /// Works only when Local is true. Content is registered before the item lookup.
    /// </summary>
    public static bool GrantLocal(string id)
    {
        if (!Local)
        {
            return false;
        }
        SoluChapterContent.Register();
        if (!DataUtil.TryGetItemData(id, out ItemData data))
        {
            return false;
        }
        ItemInstance item = new ItemInstance(id, 1, false, 0, 0);
        // Item types that need an instance get a random affix, and granting fails with nothing
        // given if no affix is found. The GUID in "N" format gives a 32-hex-digit unique id.
        if (ItemInstance.NeedsInstanceId(data.itemType))
        {
            item.affixId = DataUtil.GetRandomAffixId(data.itemType);
            if (string.IsNullOrEmpty(item.affixId))
            {
                return false;
            }
            item.affixStar = 1;
            item.instanceId = "solu-local-" + System.Guid.NewGuid().ToString("N");
        }
        ItemGrant.GrantToBagOrWarehouse(item);
        return true;
    }
}
