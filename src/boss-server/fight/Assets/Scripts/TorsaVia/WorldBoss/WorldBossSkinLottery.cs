/*
 * Runs a vehicle-skin lottery panel for a world-boss mode. Open creates a single controller, Begin
 * builds the UI from a prefab under the menu canvas, and Load asks the online service for the
 * lottery state. Each paid or free draw is first saved in PlayerPrefs as a pending record with a
 * fresh request id, and only then sent to the server. The record is deleted once a receipt with
 * the same id arrives or the server refuses the request with a positive code; otherwise the next
 * press retries the same id. Update polls progress every five seconds, handles joystick input, and
 * closes the panel once the captured account, server or service no longer matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossSkinLotteryPanel : MonoBehaviour
    {
        /// <summary>
        /// Only one panel may exist at a time: Open returns early while this is set, and Close and
        /// OnDestroy clear it only while it still points at this instance.
        /// </summary>
        private static WorldBossSkinLotteryPanel active;
        /// <summary>
        /// selection indexes the four tiles as a 2x2 grid (bit 0 is the column, bit 1 the row), so
        /// Update moves it with XOR. busy blocks input and footer rewrites while a request or the
        /// reward delay runs; refreshing guards only the background poll.
        /// </summary>
        string pool; string lastReward; long account; int zone, selection; bool busy, closed, gallery, refreshing;
        float nextRefresh;
        /// <summary>
        /// Load and Draw both increment revision; RefreshProgress captures it before awaiting, so a
        /// poll that started earlier is discarded.
        /// </summary>
        int revision;
        readonly GameObject[] buttons=new GameObject[4];
        UnityEngine.Events.UnityAction done;
        WorldBossOnlineServices service; WbSkinLotteryState state; WorldBossSkinLotteryPreview preview;
        ScrollRect galleryScroll;
        GameObject view; Transform top; Text footer, award; WbSkinLotteryPending pending; Font font;
        /// <summary>
        /// The pending-draw record is scoped by zone, account and pool, so a record saved under
        /// another login or pool is never retried here.
        /// </summary>
        string Key => "skin-lottery.pending.z"+zone+".a"+account+"."+pool;
        /// <summary>
        /// Nearly every entry point checks this and closes on failure; it turns false after Close,
        /// after a change of account or server from the values captured in Begin, or when the
        /// service instance is replaced or stops being live.
        /// </summary>
        bool Live => !closed && account==NetSession.AccountId && zone==NetSession.ServerId
            && ReferenceEquals(service,WorldBossOnlineServices.Current) && service!=null && service.Live;
        public static void Open(string family,UnityEngine.Events.UnityAction returned)
        {
            // Does nothing while a panel is open, while skins are disabled, or when the family is
            // not one of the scene's pools.
            if(active!=null)return; if(!WorldBossVehicleSkins.Enabled||!WorldBossSkinLotteryScene.Pools.Contains(family))return;
            active=new GameObject("SkinLotteryController").AddComponent<WorldBossSkinLotteryPanel>();
            active.Begin(family,returned);
        }
        void Begin(string family,UnityEngine.Events.UnityAction returned)
        {
            // The identity captured here is what Live compares against for the whole life of the
            // panel.
            pool=family;done=returned;service=WorldBossOnlineServices.Current;account=NetSession.AccountId;zone=NetSession.ServerId;
            if(!Live){Close();return;}
            var prefab=Resources.Load<GameObject>("VehicleSkins/LotteryPanel"); var menu=MenuPanel.GetInstance();
            var parent=menu==null?null:menu.GetComponentInParent<Canvas>();
            // Close also invokes the returned callback when the session still matches, so the
            // caller regains control even when the UI cannot be built.
            if(prefab==null||parent==null){Close();return;}
            font=Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular")?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            view=Instantiate(prefab,parent.transform,false);view.name="VehicleSkinLotteryPanel";view.SetActive(true);
            var rect=view.GetComponent<RectTransform>();rect.pivot=new Vector2(.5f,.5f);rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f);rect.anchoredPosition=Vector2.zero;
            // Mathf.Min(1.5f, .96428573f) is always .96428573, so the final scale is about 0.916.
            rect.localScale=Vector3.one*Mathf.Min(1.5f,.96428573f)*.95f;
            Build();
            // The panel becomes the menu's active UI and the game stays paused until Close
            // releases both.
            menu.activeUI=view;GameManager.GetInstance().isPause=true;
            // A stored record means an earlier draw may have reached the server without a receipt
            // reaching the client; keeping it makes the next A press call Draw with the same
            // request id.
            string raw=PlayerPrefs.GetString(Key,"");
            if(raw.Length>0)
            {
                // An unreadable record stops setup before Load, so state stays null and only the
                // gallery tile starts enabled.
                try{pending=JsonUtility.FromJson<WbSkinLotteryPending>(raw);}catch{SetFooter("待确认抽奖记录异常，请先联系客服。");return;}
            }
            Load();
        }
        /// <summary>
        /// Depth-first search by exact name that includes root itself; it returns the first match
        /// in child order, or null.
        /// </summary>
        static Transform Find(Transform root,string name)
        {
            if(root==null)return null;
            if(root.name==name)return root;foreach(Transform child in root){var found=Find(child,name);if(found)return found;}return null;
        }
        Text TextOn(Transform root,string name)=>Find(root,name)?.GetComponent<Text>();
        void Build()
        {
            // Hides the money display and every button outside TopList, then takes over the four
            // TopList slots.
            var money=Find(view.transform,"Money");if(money)money.gameObject.SetActive(false);
            top=Find(view.transform,"TopList");
            foreach(var button in view.GetComponentsInChildren<Button>(true)) if(!button.transform.IsChildOf(top))button.gameObject.SetActive(false);
            var names=new[]{"00","10","01","11"};
            for(int i=0;i<4;i++)
            {
                // Slot names follow the grid bits: index 1 is "10" and index 2 is "01". index is
                // copied per iteration so each listener keeps its own tile.
                int index=i;var slot=top.Find(names[i]);buttons[i]=slot.gameObject;
                // Existing listeners are removed so a click on the tile reaches only Activate.
                var button=slot.GetComponent<Button>();if(button==null)button=slot.gameObject.AddComponent<Button>();button.onClick.RemoveAllListeners();
                button.onClick.AddListener(()=>Activate(index));if(button.targetGraphic==null)button.targetGraphic=slot.GetComponent<Image>();
                var cursor=Find(slot,"Cursor");if(cursor)cursor.gameObject.SetActive(false);
            }
            footer=TextOn(view.transform,"TipText");award=TextOn(view.transform,"AwradText");var history=Find(view.transform,"历史记录panel");if(history)history.gameObject.SetActive(false);
            AddButton(view.transform,"关闭",520,510,120,45,Close).GetComponentInChildren<Text>().color=new Color(1,.2f,.2f);
            AddLabel(view.transform,WorldBossVehicleSkins.SkinName(pool),0,510,850,50,29);
            var center=Find(view.transform,"CenterList");
            if(center!=null)
            {foreach(Transform child in center)child.gameObject.SetActive(false);preview=center.gameObject.AddComponent<WorldBossSkinLotteryPreview>();preview.Configure(pool);}
            Refresh();
        }
        /// <summary>
        /// Stacks a black backing and the skin sprite on the same rect, both ignoring raycasts. For
        /// "no6" the approved picture is used when it returns a sprite; otherwise the sprite is
        /// loaded from the gallery resources folder.
        /// </summary>
        void Picture(Transform parent,string family,float x,float y,float w,float h)
        {
            var backingObject=new GameObject("SkinPictureBacking-"+family,typeof(RectTransform),typeof(Image));
            var backingRect=backingObject.GetComponent<RectTransform>();backingRect.SetParent(parent,false);backingRect.anchorMin=backingRect.anchorMax=Vector2.one*.5f;
            backingRect.anchoredPosition=new Vector2(x,y);backingRect.sizeDelta=new Vector2(w,h);
            var backing=backingObject.GetComponent<Image>();backing.color=Color.black;backing.raycastTarget=false;
            var image=new GameObject("SkinPicture-"+family,typeof(RectTransform),typeof(Image)).GetComponent<RectTransform>();
            image.SetParent(parent,false);image.anchorMin=image.anchorMax=Vector2.one*.5f;image.anchoredPosition=new Vector2(x,y);image.sizeDelta=new Vector2(w,h);
            var img=image.GetComponent<Image>();
            var approved=family=="no6"?ApprovedVehicleVisual.Picture("no6"):null;
            img.sprite=approved!=null?approved:Resources.Load<Sprite>("VehicleSkins/LotteryGallery/"+family);img.preserveAspect=true;img.raycastTarget=false;
        }
        void Refresh()
        {
            if(view==null)return;
            // Prices fall back to 315 and 35 until the first state arrives.
            var names=new[]{"免费抽","十连","单抽","皮肤图鉴"};var golds=new[]{"剩余 "+(state?.freeLeft??0)+" 次",(state?.price10??315)+" 钻以内",(state?.price1??35)+" 钻","图片 · 名称 · 特性"};
            for(int i=0;i<4;i++)
            {
                var tile=buttons[i].transform;var name=TextOn(tile,"Name");var gold=TextOn(tile,"Gold");if(name!=null)name.text=names[i];
                if(gold!=null){gold.text=golds[i];gold.resizeTextForBestFit=true;gold.resizeTextMinSize=32;gold.resizeTextMaxSize=80;}
                // The gallery tile is enabled whenever nothing is busy. The others are enabled
                // when a pending record exists, because any tile then retries it, or when the
                // lottery is enabled; the free tile also needs freeLeft above 0.
                tile.GetComponent<Button>().interactable=!busy&&(i==3||pending!=null||(state!=null&&state.enabled&&(i!=0||state.freeLeft>0)));
                var cursor=Find(tile,"Cursor");if(cursor)cursor.gameObject.SetActive(!busy&&i==selection);
            }
            var diamond=TextOn(Find(view.transform,"Diamond"),"Text");if(diamond!=null)diamond.text=(state?.diamond??0).ToString();
            if(award!=null){award.fontSize=25;award.text="特赏："+WorldBossVehicleSkins.SkinName(pool)+"　大赏：HU光爆";}
            // Footer priority: pending retry, loading, the last reward, then pity progress. For
            // example, paidSinceTop 700 shows "700 / 1980" and 1280 still to spend.
            if(!busy)SetFooter(pending!=null?"上次抽奖待确认，按A重试；不会重复扣钻。":(state==null?"正在读取抽奖信息…":(state.enabled?(lastReward??
                "每日1次免费\n保底进度 "+state.paidSinceTop+" / 1980钻　最多再花 "+(1980-state.paidSinceTop)+" 钻必得本台特赏\n普通奖品请到邮件领取；皮肤直接进入皮肤仓库。"):"皮肤抽奖尚未开放")));
        }
        async void Load()
        {
            // The bump makes any poll already in flight discard its result.
            revision++;
            if(!Live){Close();return;}
            busy=true;Refresh();
            // Live is checked again after the await because the session or service can change
            // while the query runs.
            try{state=await service.SkinLottery(pool,"lottery-query","",1,1,"");if(!Live){Close();return;}busy=false;Refresh();}
            catch(Exception ex){busy=false;Refresh();SetFooter(ex.GetBaseException().Message+"\n按A重试读取。");}
        }
        void Activate(int index)
        {
            // Order matters: the gallery needs no state, a missing state is loaded first, and a
            // stored pending draw takes precedence over starting a new one.
            if(busy||!Live)return;selection=index;
            if(index==3){ShowGallery();return;}
            if(state==null){Load();return;}
            // With a pending record, every draw tile resends the stored request unchanged,
            // whatever tile was pressed.
            if(pending!=null){Draw();return;}
            if(!state.enabled||(index==0&&state.freeLeft<=0))return;
            // Tile 1 draws ten, the others one; only tile 0 sends pay 0. The GUID "N" format gives
            // 32 hex digits without hyphens.
            pending=new WbSkinLotteryPending{reqId="sl-"+Guid.NewGuid().ToString("N"),count=index==1?10:1,pay=index==0?0:1,policyVersion=state.policyVersion};
            try
            {
                // The record is saved to disk before Draw sends anything, so a crash after sending
                // still leaves the id to confirm.
                PlayerPrefs.SetString(Key,JsonUtility.ToJson(pending));
                PlayerPrefs.Save();
            }
            catch
            {
                // The request id is deliberately not sent when only this durable
                // pending record could not be written. Ask again; nothing has
                // been deducted and no buttons will start a hidden duplicate.
                pending=null;SetFooter("抽奖记录保存失败，本次未扣钻。");return;
            }
            Draw();
        }
        async void Draw()
        {
            // Clearing lastReward and bumping revision stop the old reward text and any in-flight
            // poll from showing over this draw.
            if(!Live||pending==null||busy)return;lastReward=null;busy=true;revision++;Refresh();SetFooter("正在确认抽奖结果…");
            try
            {
                var receipt=await service.SkinLottery(pool,"lottery-draw",pending.reqId,pending.count,pending.pay,pending.policyVersion);
                if(!Live){Close();return;}
                // A mismatched receipt becomes code -3, which is not positive, so the catch keeps
                // the pending record for a retry.
                if(receipt.reqId!=pending.reqId)throw new WbException(-3,"抽奖回执不匹配");
                // The receipt replaces state, and the record is removed only after the ids match.
                state=receipt;PlayerPrefs.DeleteKey(Key);PlayerPrefs.Save();pending=null;
                // busy stays true until Spin finishes.
                StartCoroutine(Spin(receipt));
            }
            catch(Exception ex)
            {
                // Closing here skips the footer update once the session has changed.
                if(!Live){Close();return;}busy=false;
                if(ex is WbException wb&&wb.Code>0)
                {
                    // The server refused this exact request before deduction
                    // (a new policy 1592, too few diamonds 1322, the free draw
                    // used 1599...): nothing was charged and nothing is left to
                    // confirm. Retrying with the same identifier would fail again; ask again instead.
                    PlayerPrefs.DeleteKey(Key);PlayerPrefs.Save();pending=null;state=null;
                    Load();HotfixBridge.Tip(ex.GetBaseException().Message);return;
                }
                // Errors without a positive code keep the pending record, and the footer asks the
                // player to confirm the original request.
                Refresh();SetFooter(ex.GetBaseException().Message+(pending!=null?
                    "\n按A确认原请求，或B退出后再试。":"\n本次未扣钻，可返回重试。"));
            }
        }
        IEnumerator Spin(WbSkinLotteryState receipt)
        {
            // WaitForSecondsRealtime ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(.25f);
            lastReward=RewardText(receipt);busy=false;Refresh();SetFooter(lastReward);
        }
        internal static string RewardText(WbSkinLotteryState receipt)
        {
            // Blank names are dropped, and a line break comes before every third name: five names
            // give "a、b、c", a newline, then "d、e".
            var names=(receipt.results??new WbSkinLotteryResult[0]).Select(x=>x.name)
                .Where(x=>!string.IsNullOrWhiteSpace(x)).ToArray();
            string text="获得：";
            for(int i=0;i<names.Length;i++)text+=(i==0?"":(i%3==0?"\n":"、"))+names[i];
            return text+"\n本次扣除 "+receipt.costDiamond+" 钻。";
        }
        void ShowGallery()
        {
            // The preview is paused and Main hidden; the page is a full-size black child of the
            // panel.
            gallery=true;preview?.SetPaused(true);Find(view.transform,"Main").gameObject.SetActive(false);
            var page=new GameObject("SkinLotteryGallery",typeof(RectTransform),typeof(Image));
            page.transform.SetParent(view.transform,false);
            var pageRect=page.GetComponent<RectTransform>();pageRect.anchorMin=Vector2.zero;pageRect.anchorMax=Vector2.one;pageRect.offsetMin=pageRect.offsetMax=Vector2.zero;
            page.GetComponent<Image>().color=Color.black;
            AddLabel(page.transform,"皮肤图鉴",0,470,1000,60,35);
            var viewport=new GameObject("GalleryScroll",typeof(RectTransform),typeof(Image),typeof(RectMask2D),typeof(ScrollRect)).GetComponent<RectTransform>();
            viewport.SetParent(page.transform,false);viewport.anchorMin=viewport.anchorMax=new Vector2(.5f,.5f);viewport.sizeDelta=new Vector2(1160,830);
            viewport.GetComponent<Image>().color=Color.black;
            var content=new GameObject("CompleteGalleryContent",typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetParent(viewport,false);content.anchorMin=new Vector2(0,1);content.anchorMax=new Vector2(1,1);
            content.pivot=new Vector2(.5f,1);content.anchoredPosition=Vector2.zero;
            // The pictures are first placed at centre anchors and then re-anchored to the content
            // top below.
            Picture(content,pool,-300,-125,320,230);Picture(content,"no6",300,-125,320,230);
            var desc=AddLabel(content,WorldBossVehicleSkins.Description(new WbVehicleSkin{family=pool,star=1}),-300,0,540,1,26);
            var noDesc=AddLabel(content,WorldBossVehicleSkins.Description(new WbVehicleSkin{family="no6",star=1}),300,0,540,1,26);
            foreach(var label in new[]{desc,noDesc})
            {
                label.lineSpacing=1.12f;label.alignment=TextAnchor.UpperLeft;label.horizontalOverflow=HorizontalWrapMode.Wrap;label.verticalOverflow=VerticalWrapMode.Overflow;
                var rect=label.rectTransform;rect.anchorMin=rect.anchorMax=new Vector2(.5f,1);rect.pivot=new Vector2(.5f,1);
                // Each label's height is its preferredHeight plus 16, so all wrapped text fits
                // inside its rect.
                rect.sizeDelta=new Vector2(540,label.preferredHeight+16);
            }
            desc.rectTransform.anchoredPosition=new Vector2(-300,-255);noDesc.rectTransform.anchoredPosition=new Vector2(300,-255);
            // Normalize the picture frame exactly like the two description
            // labels. Together the block is centered at x=0 and spans
            // exactly x=±460 in the fixed 1160-wide viewport.
            foreach(var id in new[]{pool,"no6"}) foreach(var name in new[]{"SkinPicture-","SkinPictureBacking-"})
            {
                // The names match those built in Picture, so both the sprite and its backing move
                // together.
                var rect=content.Find(name+id)?.GetComponent<RectTransform>();
                if(rect!=null){rect.anchorMin=rect.anchorMax=new Vector2(.5f,1);rect.anchoredPosition=new Vector2(id==pool?-300:300,-125);}
            }
            // after is the top offset of the publicity text: with descriptions of 180 and 240 high
            // it is 255+240+30 = 525.
            float after=255+Mathf.Max(desc.preferredHeight,noDesc.preferredHeight)+30;
            var pub=AddLabel(content,state?.publicity??"正在读取概率…",0,0,1120,1,24);
            pub.alignment=TextAnchor.UpperLeft;pub.horizontalOverflow=HorizontalWrapMode.Wrap;pub.verticalOverflow=VerticalWrapMode.Overflow;
            pub.rectTransform.anchorMin=pub.rectTransform.anchorMax=new Vector2(.5f,1);pub.rectTransform.pivot=new Vector2(.5f,1);
            pub.rectTransform.anchoredPosition=new Vector2(0,-after);pub.rectTransform.sizeDelta=new Vector2(1120,pub.preferredHeight+16);
            // The content height covers everything for scrolling: after 525 and publicity 600 give
            // 1155, more than the 830-high viewport.
            content.sizeDelta=new Vector2(0,after+pub.preferredHeight+30);
            galleryScroll=viewport.GetComponent<ScrollRect>();galleryScroll.viewport=viewport;galleryScroll.content=content;
            // Keep the picture/description block centered on the authored
            // black background. A horizontal scrollbar, whose handle sits at
            // the left, makes a centered block look like a shifted page.
            galleryScroll.horizontal=false;galleryScroll.vertical=true;galleryScroll.inertia=false;
            galleryScroll.movementType=ScrollRect.MovementType.Clamped;galleryScroll.scrollSensitivity=45f;
            // A value of 1 starts the view at the top of the content.
            galleryScroll.verticalNormalizedPosition=1f;
            // Back to standard size, slightly below the scroll window, so it
            // never touches the picture or the long probability disclosure.
            AddButton(page.transform,"返回",0,-490,240,55,CloseGallery);
        }
        void CloseGallery()
        {
            // Destroys the generated page, then shows Main and resumes the preview.
            var page=view.transform.Find("SkinLotteryGallery");if(page!=null)Destroy(page.gameObject);
            gallery=false;Find(view.transform,"Main").gameObject.SetActive(true);preview?.SetPaused(false);
        }
        async void RefreshProgress()
        {
            // Skipped while another poll runs, while busy, or when not live; errors are ignored
            // because the poll is only a background update.
            if(refreshing||busy||!Live)return;refreshing=true;int captured=revision;
            try{var fresh=await service.SkinLottery(pool,"lottery-query","",1,1,"");if(Live)ApplyProgress(fresh,captured);}
            catch{}
            finally{refreshing=false;}
        }
        bool ApplyProgress(WbSkinLotteryState value,int captured)
        {
            // A draw may start or complete while this read-only query is in
            // flight; its result must never overwrite the newer animation.
            if(busy||captured!=revision)return false;state=value;Refresh();return true;
        }
        /// <summary>
        /// Regaining focus clears the timer, so the next Update polls at once.
        /// </summary>
        void OnApplicationFocus(bool focused){if(focused)nextRefresh=0;}
        void Update()
        {
            if(!Live){Close();return;}
            // The interval uses unscaled time, and polling stops while busy or in the gallery.
            if(!busy&&!gallery&&Time.unscaledTime>=nextRefresh)
            {nextRefresh=Time.unscaledTime+5f;RefreshProgress();}
            var joy=InputManager.GetInstance()?.myJoystickController;if(joy==null)return;
            // B or Escape leaves the gallery first, and closes the panel otherwise.
            if(joy.bBtn.IsClick()||Input.GetKeyDown(KeyCode.Escape)){if(gallery)CloseGallery();else Close();return;}
            // While the gallery is visible, A and left/right are ignored;
            // up/down only scroll the probability disclosure.
            if(gallery){if(galleryScroll!=null){if(joy.arrowUpBtn.IsClick())galleryScroll.verticalNormalizedPosition=Mathf.Clamp01(galleryScroll.verticalNormalizedPosition+.12f);if(joy.arrowDownBtn.IsClick())galleryScroll.verticalNormalizedPosition=Mathf.Clamp01(galleryScroll.verticalNormalizedPosition-.12f);}return;}
            if(busy)return;
            // From tile 0, right gives 1 and then down gives 3; pressing the same axis again
            // returns to the previous tile.
            if(joy.arrowLeftBtn.IsClick()||joy.arrowRightBtn.IsClick()){selection^=1;Refresh();}
            if(joy.arrowUpBtn.IsClick()||joy.arrowDownBtn.IsClick()){selection^=2;Refresh();}
            if(joy.aBtn.IsClick())Activate(selection);
        }
        void SetFooter(string text)
        {
            if(footer==null)return;
            // The style is reset on every call because Refresh and error paths share this one
            // label.
            footer.fontSize=30;footer.resizeTextForBestFit=true;footer.resizeTextMinSize=22;footer.resizeTextMaxSize=30;
            footer.text=text;footer.color=Color.white;
        }
        Text AddLabel(Transform parent,string text,float x,float y,float w,float h,int size)
        {
            var obj=new GameObject("Label",typeof(RectTransform),typeof(Text));var rect=obj.GetComponent<RectTransform>();
            rect.SetParent(parent,false);rect.anchorMin=rect.anchorMax=new Vector2(.5f,.5f);rect.anchoredPosition=new Vector2(x,y);rect.sizeDelta=new Vector2(w,h);
            var label=obj.GetComponent<Text>();label.font=font;label.text=text;label.fontSize=size;label.color=Color.white;label.alignment=TextAnchor.MiddleCenter;label.raycastTarget=false;return label;
        }
        GameObject AddButton(Transform parent,string text,float x,float y,float w,float h,UnityEngine.Events.UnityAction action)
        {
            // The label itself becomes the button's target graphic and click area.
            var label=AddLabel(parent,text,x,y,w,h,25);label.raycastTarget=true;
            var button=label.gameObject.AddComponent<Button>();button.targetGraphic=label;button.onClick.AddListener(action);return label.gameObject;
        }
        void Close()
        {
            // The closed flag makes repeated calls from Update, buttons and error paths harmless.
            if(closed)return;closed=true;preview?.Dispose();if(active==this)active=null;if(view!=null)Destroy(view);
            // Menu focus, unpausing and the callback are restored only while the same account and
            // service instance are current; pause is kept while the battle scene reports busy.
            if(account==NetSession.AccountId&&ReferenceEquals(service,WorldBossOnlineServices.Current))
            {
                var menu=MenuPanel.GetInstance();if(menu!=null&&menu.activeUI==view)menu.activeUI=null;
                var game=GameManager.GetInstance();if(game!=null&&!game.BattleSceneBusy())game.isPause=false;done?.Invoke();
            }
            Destroy(gameObject);
        }
        /// <summary>
        /// Covers destruction that bypasses Close, such as a scene unload, by releasing the
        /// preview, the view and the singleton slot.
        /// </summary>
        void OnDestroy(){preview?.Dispose();if(view!=null)Destroy(view);if(active==this)active=null;}
    }

    /// <summary>
    /// Plain data that JsonUtility can serialize, holding a labels array and an ends array; nothing
    /// in this class ties their lengths together.
    /// </summary>
    [Serializable]
    public sealed class SkinLotteryPreviewTimeline
    {
        public string[] labels;
        public double[] ends;
    }
}
