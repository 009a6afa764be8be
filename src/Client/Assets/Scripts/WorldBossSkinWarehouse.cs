/*
 * Builds and runs a full-screen Unity UGUI warehouse for world-boss vehicle skins: a paged,
 * filtered and sorted grid of cards, a two-card breakthrough (merge) selection, a scrolling detail
 * page and an animated merge result. Pins and sort mode persist in PlayerPrefs under a prefix per
 * server and account, and the static Ordered reads both to order rows. Each Show or ShowDetail
 * call destroys the previous canvas and rebuilds it from the passed state. Callers re-enter
 * through the navigate callback, which card selection also reaches through redraw, so the
 * selection lives in FirstId and SecondId across rebuilds. Result must follow a Show, because it
 * draws onto that panel and runs its animation on the lifetime component only Show adds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// Owns at most one canvas root at a time; Dispose destroys it and every Show variant calls
    /// Dispose first.
    /// </summary>
    public sealed class WorldBossSkinWarehouse : IDisposable
    {
        /// <summary>
        /// Cards per page, laid out as a 4 by 2 grid in Show.
        /// </summary>
        public const int PageSize = 8;
        /// <summary>
        /// Ids of the selected cards; Show re-validates them against the current state on every
        /// rebuild.
        /// </summary>
        public string FirstId { get; private set; }
        public string SecondId { get; private set; }
        public int Page { get; private set; }
        /// <summary>
        /// Null when no state has been shown yet.
        /// </summary>
        public string MergePolicyVersion { get { return current?.mergePolicyVersion; } }
        /// <summary>
        /// live and close are handed to the lifetime components, and close also backs the close
        /// button.
        /// </summary>
        private readonly long account; private readonly Func<bool> live; private readonly Action close;
        private GameObject root; private RectTransform panel; private Font font;
        /// <summary>
        /// working marks a merge request in flight and locked a retry-only state; both gate button
        /// interactability. status holds the last selection error and is shown by the next Show
        /// when it gets no explicit message.
        /// </summary>
        private bool working, locked; private string status;
        /// <summary>
        /// redraw re-runs navigate with the current family and Page so a selection change rebuilds
        /// the same view.
        /// </summary>
        private WbVehicleSkins current; private Action redraw;
        private Action<WbVehicleSkin, WbVehicleSkin> breakthrough;

        public WorldBossSkinWarehouse(long owner, Func<bool> isLive, Action onClose)
        { account = owner; live = isLive; close = onClose; }
        /// <summary>
        /// Prefix shared by pin and sort keys, so the same account on another server keeps separate
        /// settings; it ends with a dot that callers extend.
        /// </summary>
        private static string Key(long account)
        { return "vehicle-skin-warehouse.z" + NetSession.ServerId + "." + account + "."; }
        public static bool IsPinned(long account, string id)
        { return PlayerPrefs.GetInt(Key(account)+"pin."+id, 0) == 1; }
        /// <summary>
        /// Flips the stored pin: present means pinned, absent means not, and Save flushes it to
        /// disk at once.
        /// </summary>
        public static void TogglePin(long account, string id)
        {
            string key = Key(account)+"pin."+id;
            if (IsPinned(account,id)) PlayerPrefs.DeleteKey(key); else PlayerPrefs.SetInt(key,1);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Out-of-range stored values are clamped into 0 to 3, so they can always index Modes.
        /// </summary>
        public static int SortMode(long account)
        { return Mathf.Clamp(PlayerPrefs.GetInt(Key(account)+"sort",0),0,3); }
        public static void SetSort(long account, int mode)
        { PlayerPrefs.SetInt(Key(account)+"sort", Mathf.Clamp(mode,0,3)); PlayerPrefs.Save(); }
        public static WbVehicleSkin[] Visible(long account, WbVehicleSkin[] rows)
        { return (rows ?? new WbVehicleSkin[0]).Where(x => x != null).ToArray(); }
        /// <summary>
        /// An empty family keeps every family. Pinned cards come first; within that, mode 0 sorts
        /// star high to low, 1 low to high, 2 by family then star high to low, and 3 adds nothing,
        /// so LINQ's stable sort keeps input order. Non-mergeable families sort as star 0 in modes
        /// 0 and 1.
        /// </summary>
        public static WbVehicleSkin[] Ordered(long account, WbVehicleSkin[] rows, string family)
        {
            IOrderedEnumerable<WbVehicleSkin> q = Visible(account, rows)
                .Where(x => family == "" || x.family == family)
                .OrderByDescending(x => IsPinned(account,x.id));
            switch (SortMode(account))
            {
                case 1: q = q.ThenBy(x => WorldBossVehicleSkins.CanMerge(x.family)?x.star:0); break;
                case 2: q = q.ThenBy(x => x.family).ThenByDescending(x => x.star); break;
                case 3: break;
                default: q = q.ThenByDescending(x => WorldBossVehicleSkins.CanMerge(x.family)?x.star:0); break;
            }
            return q.ToArray();
        }
        public void Hide()
        {
            if (root != null) root.SetActive(false);
        }

        /// <summary>
        /// Safe to call repeatedly; root is nulled so Hide and Result see no canvas afterwards.
        /// </summary>
        public void Dispose()
        {
            if (root != null) { root.SetActive(false); UnityEngine.Object.Destroy(root); }
            root = null;
        }

        public void Show(WbVehicleSkins state, string family, int page, Action<string, int> navigate,
                         Action<WbVehicleSkin> detail, Action trial, Action theme,
                         Action<WbVehicleSkin, WbVehicleSkin> merge = null, bool waiting = false,
                         string message = null, bool retryOnly = false)
        {
            // message falls back to status so a selection error from Select appears after redraw.
            // The redraw lambda reads Page when invoked, after it is clamped below.
            Dispose(); current = state; breakthrough = merge; working = waiting; locked = retryOnly; message = message ?? status; redraw = () => navigate(family, Page);
            // Drops selections whose cards vanished from the new state, promoting the second to
            // first when only the first is gone.
            if (Find(FirstId) == null) { FirstId = SecondId; SecondId = null; }
            if (Find(SecondId) == null) SecondId = null;
            font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            root = new GameObject("SkinWarehouse", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // Overlay canvas at sorting order 130, scaled from a 1280 by 720 reference with Expand
            // so the whole panel stays on screen.
            Canvas canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 130;
            CanvasScaler scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1280, 720); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            root.AddComponent<WorldBossSkinWarehouseLifetime>().Initialize(live, close);
            // The shade is stretched to the full canvas, so its size arguments are overridden.
            RectTransform shade = Box(root.transform, "Shade", 0, 0, 1280, 720, new Color(0,0,0,.8f)); shade.anchorMin = Vector2.zero; shade.anchorMax = Vector2.one; shade.sizeDelta = Vector2.zero;
            panel = Box(root.transform, "Panel", 0, 0, 1056, 596, new Color(.025f,.025f,.025f));
            // Edges sit at plus and minus 297, just inside the 596-high panel.
            Box(panel, "TopEdge", 0, 297, 1056, 2, new Color(.82f,.8f,.67f)); Box(panel, "BottomEdge", 0, -297, 1056, 2, new Color(.82f,.8f,.67f));
            TextAt(panel, "皮肤仓库", -365, 255, 280, 42, 30, TextAnchor.MiddleLeft);
            TextAt(panel, "共 " + Visible(account,state?.skins).Length + " 张", 220, 255, 220, 38, 23);
            ButtonAt("关闭", 439, 255, 112, 42, close);
            string[] filters = { "", "crimson", "thunder", "desert", "no6" };
            // Five filter buttons spaced 147 apart from x = -445; choosing one resets to page 0
            // and the active one is highlighted.
            for (int i=0;i<filters.Length;i++) {
                string value=filters[i]; ButtonAt(value==""?"全部":WorldBossVehicleSkins.Name(value), -445+i*147, 193, 138, 42, () => navigate(value,0), value==family);
            }
            int mode=SortMode(account);
            // Cycles through the four modes, e.g. mode 3 goes to (3+1)%4 = 0, and returns to page
            // 0.
            ButtonAt("排序："+Modes[mode], 380, 193, 246, 42, () => { SetSort(account,(mode+1)%Modes.Length); navigate(family,0); });
            // Ceiling division with a floor of one page: 17 rows give (17+7)/8 = 3 pages, 0 rows
            // give 1, so the clamp below never gets a negative upper bound.
            WbVehicleSkin[] rows=Ordered(account,state?.skins,family); int pages=Math.Max(1,(rows.Length+PageSize-1)/PageSize);
            Page=Mathf.Clamp(page,0,pages-1); int index=0;
            foreach (WbVehicleSkin card in rows.Skip(Page*PageSize).Take(PageSize)) {
                // Grid slot from index: index 5 gives x = -378+1*252 = -126 and y = 77-1*163 =
                // -86.
                WbVehicleSkin value=card; float x=-378+index%4*252, y=77-index/4*163; index++;
                RectTransform row=Box(panel,"Card-"+value.id,x,y,238,148,new Color(.09f,.1f,.11f));
                Button cardButton=row.gameObject.AddComponent<Button>(); cardButton.targetGraphic=row.GetComponent<Image>(); cardButton.interactable=!working && !locked;
                // In merge mode a mergeable card below 7 stars toggles selection; any other card,
                // or any card when no merge callback was given, opens details.
                cardButton.onClick.AddListener(() => { if (breakthrough != null && WorldBossVehicleSkins.CanMerge(value.family) && value.star < 7) Select(value); else detail(value); });
                bool rated=WorldBossVehicleSkins.CanMerge(value.family);
                TextAt(row, WorldBossVehicleSkins.SkinName(value.family), 0, rated?39:0, 220, 36, 25);
                if (rated) TextAt(row, value.star+" 星", 0, 0, 220, 36, 27);
                if (value.id == FirstId || value.id == SecondId) {
                    Outline border=row.gameObject.AddComponent<Outline>(); border.effectColor=new Color(.2f,.85f,1f); border.effectDistance=new Vector2(3,-3);
                    RectTransform badge=Box(row,"SelectionBadge",0,-49,230,38,new Color(.03f,.29f,.38f));
                    TextAt(badge, SelectionLabel(value), 0, 0, 224, 34, 20).color=Color.white;
                } else TextAt(row,(IsPinned(account,value.id)?"已置顶":"")+(!string.IsNullOrEmpty(value.tankId)?"　已装备":"") ,-24,-43,180,32,18);
                // Since card clicks select in merge mode, a separate small button keeps details
                // reachable.
                if (breakthrough != null) {
                    RectTransform btn=Box(row,"Detail",91,52,47,30,new Color(.13f,.13f,.13f));
                    Button detailButton=btn.gameObject.AddComponent<Button>(); detailButton.targetGraphic=btn.GetComponent<Image>(); detailButton.interactable=!working && !locked;
                    detailButton.onClick.AddListener(() => detail(value)); TextAt(btn,"详情",0,0,45,30,16).color=Color.white;
                }
            }
            if (rows.Length == 0) TextAt(panel,"尚未获得皮肤", 0, 0, 500, 60, 28);
            WbVehicleSkin first=Find(FirstId), second=Find(SecondId);
            if (breakthrough != null && first!=null && second!=null) {
                // The higher-star card is the main card and ties go to the first pick, the same
                // rule ValidPair and SelectionLabel use.
                WbVehicleSkin main=first.star>=second.star?first:second, material=main==first?second:first;
                TextAt(panel, "主卡 "+main.star+"星 + 材料 "+material.star+"星 → "+(main.star+1)+"星　成功率 "+WorldBossVehicleSkins.MergeChance(main.star,material.star,current?.mergeChanceByStars)+"%", 0,-184,980,32,22).color=Color.white;
                // ButtonAt also applies working and locked, so while locked only a button labelled
                // for retry stays clickable.
                ButtonAt("取消选择", -404,-226,160,42, () => { ClearSelection(); redraw(); }, false, !working && !locked);
                // The label switches to the retry text when a message exists, which is the only
                // label ButtonAt allows while locked.
                ButtonAt(working ? "正在确认…" : (message==null ? "开始突破" : "重试确认"), 0,-226,360,48, () => breakthrough(main,material), false, !working);
                TextAt(panel, message ?? "失败仅消耗材料卡，主卡不掉星", 0,-273,660,30,18).color=Color.white;
            } else {
                ButtonAt("上一页", -190,-212,140,42, () => navigate(family,Page-1),false,Page>0);
                TextAt(panel,(Page+1)+" / "+pages+" 页",0,-212,182,42,24);
                ButtonAt("下一页", 190,-212,140,42, () => navigate(family,Page+1),false,Page+1<pages);
                if (breakthrough != null && first != null) TextAt(panel, "已选："+WorldBossVehicleSkins.Label(first)+"　再选一张同款皮肤", 0,-172,980,30,20).color=Color.white;
                else if (message != null) TextAt(panel, message, 0,-172,980,30,20).color=Color.white;
            }
            // Offers the no6 unlock only when effect choices remain and no owned skin is of that
            // family.
            if ((state?.effectChoicesAvailable ?? 0) > 0 && !(state?.skins ?? new WbVehicleSkin[0]).Any(x=>x.family=="no6")) ButtonAt("解锁"+WorldBossVehicleSkins.SkinName("no6"), -365,-212,280,42, theme);
        }
        public void ShowDetail(WbVehicleSkin skin, System.Collections.Generic.List<ChoiceItem> choices)
        {
            // working and locked are reset so the detail buttons built by ButtonAt start enabled.
            Dispose(); working=locked=false; font=Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            root=new GameObject("SkinWarehouse",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
            Canvas canvas=root.GetComponent<Canvas>(); canvas.renderMode=RenderMode.ScreenSpaceOverlay; canvas.sortingOrder=130;
            CanvasScaler scaler=root.GetComponent<CanvasScaler>(); scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution=new Vector2(1280,720); scaler.screenMatchMode=CanvasScaler.ScreenMatchMode.Expand;
            RectTransform shade=Box(root.transform,"Shade",0,0,1280,720,new Color(0,0,0,.8f)); shade.anchorMin=Vector2.zero; shade.anchorMax=Vector2.one; shade.sizeDelta=Vector2.zero;
            panel=Box(root.transform,"Panel",0,0,1056,596,new Color(.025f,.025f,.025f));
            Box(panel,"TopEdge",0,297,1056,2,new Color(.82f,.8f,.67f)); Box(panel,"BottomEdge",0,-297,1056,2,new Color(.82f,.8f,.67f));
            TextAt(panel,"皮肤详情",-365,255,280,42,30,TextAnchor.MiddleLeft).color=Color.white;
            RectTransform viewport=Box(panel,"DescriptionViewport",0,12,984,410,new Color(.035f,.035f,.035f)); viewport.gameObject.AddComponent<RectMask2D>();
            // Height 0 is a placeholder; the ContentSizeFitter below sets the real height from the
            // text.
            Text body=TextAt(viewport,WorldBossVehicleSkins.Description(skin),0,0,952,0,25,TextAnchor.UpperLeft);
            body.name="CompleteSkinDescription"; body.color=Color.white; body.lineSpacing=1.18f; body.supportRichText=false; body.horizontalOverflow=HorizontalWrapMode.Wrap; body.verticalOverflow=VerticalWrapMode.Overflow;
            // Top-anchored and stretched across the viewport with 16 px inset per side, so the
            // text grows downward as content of the ScrollRect.
            RectTransform text=body.rectTransform; text.anchorMin=new Vector2(0,1); text.anchorMax=Vector2.one; text.pivot=new Vector2(.5f,1); text.anchoredPosition=new Vector2(0,-8); text.sizeDelta=new Vector2(-32,0);
            body.gameObject.AddComponent<ContentSizeFitter>().verticalFit=ContentSizeFitter.FitMode.PreferredSize;
            ScrollRect scroll=viewport.gameObject.AddComponent<ScrollRect>(); scroll.viewport=viewport; scroll.content=text; scroll.horizontal=false; scroll.movementType=ScrollRect.MovementType.Clamped; scroll.inertia=false; scroll.scrollSensitivity=36;
            RectTransform bar=Box(panel,"DetailScrollBar",502,12,10,410,new Color(.12f,.12f,.12f));
            RectTransform handle=Box(bar,"Handle",0,0,10,100,new Color(.6f,.6f,.6f));
            // Bottom-to-top direction matches ScrollRect's vertical normalized position, where 1
            // is the top.
            Scrollbar scrollbar=bar.gameObject.AddComponent<Scrollbar>(); scrollbar.direction=Scrollbar.Direction.BottomToTop; scrollbar.handleRect=handle; scrollbar.targetGraphic=handle.GetComponent<Image>();
            scroll.verticalScrollbar=scrollbar; scroll.verticalScrollbarVisibility=ScrollRect.ScrollbarVisibility.AutoHide;
            Button[] buttons=new Button[choices.Count];
            // Buttons are centred around x = 0 at 200 spacing: three choices land at -200, 0 and
            // 200. ButtonAt returns nothing, so each button is taken as the panel's newest child.
            for (int i=0;i<choices.Count;i++) { ChoiceItem choice=choices[i]; ButtonAt(choice.text,(i-(choices.Count-1)/2f)*200,-253,184,44,()=>choice.action()); buttons[i]=panel.GetChild(panel.childCount-1).GetComponent<Button>(); foreach (Text label in buttons[i].GetComponentsInChildren<Text>()) label.color=Color.white; }
            // The last choice's action is passed separately to the lifetime component along with
            // the scroll view and buttons.
            root.AddComponent<WorldBossSkinDetailsLifetime>().Initialize(live,close,()=>choices[choices.Count-1].action(),scroll,buttons);
            // Forces layout so the fitted text height exists before scrolling to the top.
            UnityEngine.Canvas.ForceUpdateCanvases();
            scroll.verticalNormalizedPosition=1;
        }
        private WbVehicleSkin Find(string id)
        { return (current?.skins ?? new WbVehicleSkin[0]).FirstOrDefault(x => x != null && x.id == id); }
        public void ClearSelection()
        { FirstId = SecondId = null; status = null; }
        public void SelectFirst(WbVehicleSkin card)
        { FirstId = card.id; SecondId = null; }
        /// <summary>
        /// The lower-star card is the material, b on a tie, and must not be equipped; same family,
        /// a mergeable family and a nonzero default merge chance are also required.
        /// </summary>
        public static bool ValidPair(WbVehicleSkin a, WbVehicleSkin b)
        { return a != null && b != null && a.id != b.id && a.family == b.family && WorldBossVehicleSkins.CanMerge(a.family) && WorldBossVehicleSkins.MergeChance(a.star,b.star,null)!=0 && string.IsNullOrEmpty((a.star>=b.star?b:a).tankId); }
        private string SelectionLabel(WbVehicleSkin card)
        {
            WbVehicleSkin first=Find(FirstId),second=Find(SecondId);
            // With only one card chosen, roles are not yet decided.
            if (first==null || second==null) return "✓ 已选中";
            return card.id==(first.star>=second.star?first:second).id ? "✓ 主卡 · 已选中" : "✓ 材料 · 已选中";
        }
        private void Select(WbVehicleSkin card)
        {
            // Ignored while a request is pending or locked. Clicking the first card promotes the
            // second, clicking the second drops it, and a third card is rejected with a status
            // message instead of replacing a pick.
            if (working || locked) return; status=null;
            if (card.id==FirstId) { FirstId=SecondId; SecondId=null; }
            else if (card.id==SecondId) SecondId=null;
            else if (FirstId==null) FirstId=card.id;
            else if (SecondId==null && ValidPair(Find(FirstId),card)) SecondId=card.id;
            else status = SecondId==null ? "请选择同款皮肤，材料卡需先卸下" : "先取消一张已选皮肤";
            // Rebuilds through navigate so the new selection and status are drawn.
            redraw?.Invoke();
        }
        public void Result(WbVehicleSkinMerge result, Action done)
        {
            // working stays true until the next Show passes a new waiting value, so the grid stays
            // disabled under the result overlay.
            if (root==null) return; working=true;
            foreach (Button button in root.GetComponentsInChildren<Button>()) button.interactable=false;
            RectTransform overlay=Box(panel,"BreakthroughResult",0,0,1056,596,new Color(0,0,0,.93f));
            RectTransform content=Box(overlay,"ResultContent",0,0,700,270,new Color(.07f,.07f,.07f));
            Color accent = result.success ? new Color(1f,.82f,.25f) : new Color(1f,.28f,.22f);
            TextAt(content, result.success ? "突破成功" : "突破失败", 0,53,680,70,54).color=accent;
            TextAt(content, result.success ? result.beforeStar+" 星 → "+result.afterStar+" 星" : "主卡保留 "+result.afterStar+" 星", 0,-23,620,50,30).color=Color.white;
            RectTransform[] lines=new RectTransform[12];
            // Twelve burst lines, longer on success, placed by AnimationFrame each frame.
            for (int i=0;i<lines.Length;i++) lines[i]=Box(overlay,"Burst"+i,0,0,result.success?80:54,4,accent);
            RectTransform doneBox=Box(overlay,"ResultDone",0,-190,230,46,new Color(.06f,.3f,.1f));
            // Starts disabled and is enabled by Animate when the animation ends; continuing clears
            // the selection before done runs.
            Button ok=doneBox.gameObject.AddComponent<Button>(); ok.targetGraphic=doneBox.GetComponent<Image>(); ok.interactable=false;
            ok.onClick.AddListener(() => { ClearSelection(); done(); }); TextAt(doneBox,"继续",0,0,220,46,24).color=Color.white;
            root.GetComponent<WorldBossSkinWarehouseLifetime>().StartCoroutine(Animate(result.success,content,lines,ok));
        }

        public static void AnimationFrame(bool success, float elapsed, RectTransform content, RectTransform[] lines)
        {
            // Cubic ease-out over 0.85 s: at elapsed 0.425, p = 0.5 and eased = 1-0.125 = 0.875.
            float p=Mathf.Clamp01(elapsed/.85f), eased=1-Mathf.Pow(1-p,3);
            content.localScale=Vector3.one*(success ? Mathf.Lerp(.65f,1,eased) : 1);
            // Failure shakes sideways with amplitude 18*(1-p), decaying to rest at p = 1.
            content.anchoredPosition=success ? Vector2.zero : new Vector2(Mathf.Sin(p*65)*18*(1-p),0);
            for (int i=0;i<lines.Length;i++) {
                float angle=i*Mathf.PI*2/lines.Length;
                // Lines start on a 100 radius and spread to 340, at 30 degree steps for twelve
                // lines; at eased 0.875 the radius is 310. Failure tilts each line an extra 40
                // degrees, and alpha fades to 0.
                lines[i].anchoredPosition=new Vector2(Mathf.Cos(angle),Mathf.Sin(angle))*(100+240*eased);
                lines[i].localRotation=Quaternion.Euler(0,0,angle*Mathf.Rad2Deg+(success?0:40));
                Color color=lines[i].GetComponent<Image>().color; color.a=1-p; lines[i].GetComponent<Image>().color=color;
            }
        }

        private static IEnumerator Animate(bool success, RectTransform content, RectTransform[] lines, Button done)
        {
            const float total=.85f; float elapsed=0;
            // Unscaled time keeps the animation running when timeScale is 0; the final call pins
            // the end state exactly before enabling the button.
            while (elapsed<total) { AnimationFrame(success,elapsed,content,lines); elapsed+=Time.unscaledDeltaTime; yield return null; }
            AnimationFrame(success,total,content,lines); done.interactable=true;
        }

        /// <summary>
        /// Every element is centre-anchored, so x and y are offsets from the parent's centre.
        /// </summary>
        private static RectTransform Box(Transform parent,string name,float x,float y,float w,float h,Color color)
        { GameObject o=new GameObject(name,typeof(RectTransform),typeof(Image)); RectTransform r=o.GetComponent<RectTransform>(); r.SetParent(parent,false); r.anchorMin=r.anchorMax=new Vector2(.5f,.5f); r.sizeDelta=new Vector2(w,h); r.anchoredPosition=new Vector2(x,y); o.GetComponent<Image>().color=color; return r; }
        /// <summary>
        /// Uses the font field, so it is valid only after Show or ShowDetail has loaded it.
        /// raycastTarget is off so labels never block clicks on the button or card beneath them.
        /// </summary>
        private Text TextAt(Transform parent,string text,float x,float y,float w,float h,int size,TextAnchor alignment=TextAnchor.MiddleCenter)
        { GameObject o=new GameObject("Text",typeof(RectTransform),typeof(Text)); RectTransform r=o.GetComponent<RectTransform>(); r.SetParent(parent,false); r.anchorMin=r.anchorMax=new Vector2(.5f,.5f); r.sizeDelta=new Vector2(w,h); r.anchoredPosition=new Vector2(x,y); Text t=o.GetComponent<Text>(); t.font=font; t.fontSize=size; t.color=new Color(.94f,.85f,.57f); t.alignment=alignment; t.text=text; t.raycastTarget=false; return t; }
        /// <summary>
        /// Always parents to panel and names the object by its label, and that label also decides
        /// the lock exception.
        /// </summary>
        private void ButtonAt(string text,float x,float y,float w,float h,Action action,bool selected=false,bool enabled=true)
        { RectTransform box=Box(panel,text,x,y,w,h,selected?new Color(.34f,.31f,.21f):new Color(.18f,.2f,.22f)); Button b=box.gameObject.AddComponent<Button>(); b.targetGraphic=box.GetComponent<Image>(); b.interactable=enabled && !working && (!locked || text == "重试确认"); b.onClick.AddListener(() => action()); TextAt(box,text,0,0,w-8,h,22); }

        /// <summary>
        /// Indexed by SortMode, so its four entries must stay in step with the 0 to 3 clamp and the
        /// switch in Ordered.
        /// </summary>
        private static readonly string[] Modes = { "星级从高到低","星级从低到高","按皮肤名称","按获得顺序" };
    }
}
