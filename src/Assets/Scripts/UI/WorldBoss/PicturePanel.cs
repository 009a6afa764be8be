/*
 * Shows world boss story pictures, and the treasure map render, as an overlay that pauses the game
 * until A or B is pressed. The static openers load their content. On failure they pass the
 * callback to the scene's message helpers. On success OpenTreasure calls Open, which builds a
 * canvas beside AsidePanel with a title, the picture, optional body text and a return hint, then
 * attaches this component. The component saves the GameManager pause flag and forces a pause while
 * shown. Close restores the flag, destroys the overlay and invokes the callback, while OnDestroy
 * releases any owned texture. RenderTreasureNeighborhood copies the map around the treasure point
 * into a temporary scene and renders it offscreen into a new RenderTexture.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 活动图鉴：A/B返回
    /// </summary>
    public sealed class WorldBossPicturePanel : MonoBehaviour
    {
        /// <summary>
        /// Callback for when the player leaves the overlay; Close clears it before invoking, so a
        /// second Close calls nothing.
        /// </summary>
        UnityAction returned;
        /// <summary>
        /// Texture passed to Open as owned; OnDestroy releases and destroys it.
        /// </summary>
        RenderTexture rendered;
        /// <summary>
        /// Frame on which the overlay was built; Update ignores input on that frame, so a click
        /// still reported then cannot close the overlay at once.
        /// </summary>
        int openedFrame;
        /// <summary>
        /// GameManager whose pause flag was forced, and that flag's earlier value; the flag is
        /// restored only if the same instance is still current and no battle scene is busy.
        /// </summary>
        GameManager owner; bool paused;
        /// <summary>
        /// Open uses both singletons without null checks, so if either is missing the callback runs
        /// at once and nothing is shown.
        /// </summary>
        public static void OpenTreasure(UnityAction returned)
        {
            var menu = MenuPanel.GetInstance();
            var aside = AsidePanel.GetInstance();
            if (menu == null || aside == null)
            {
                returned?.Invoke();
                return;
            }
            var picture=Resources.Load<Texture2D>("WorldBoss/StoryArt/TreasureMap");
            if(picture==null)
            {
                WorldBossPreludeScene.Message("藏宝图暂时无法显示，请稍后再试。", returned);
                return;
            }
            // Passes no owned texture, so nothing is released on close and no cross mark is drawn.
            Open(picture,"藏宝图", returned, null);
        }
        /// <summary>
        /// Delegates to WantedPanel; the finish wrapper makes returned run at most once, whether
        /// WantedPanel calls it or the catch block does.
        /// </summary>
        public static void OpenWanted(UnityAction returned)
        {
            var poster=Resources.Load<Texture2D>("WorldBoss/StoryArt/WantedPoster");
            if(poster==null){WorldBossPreludeScene.Message("悬赏令正在准备。",returned);return;}
            var game=GameManager.GetInstance();
            // Pause flag and active menu UI are captured before opening so a failure can roll them
            // back.
            bool wasPaused=game!=null && game.isPause;
            var menu=MenuPanel.GetInstance();
            var oldUi=menu==null?null:menu.activeUI;
            bool completed=false;
            UnityAction finish=()=>{
                if(completed)return;
                completed=true;
                returned?.Invoke();
            };
            WantedPanel wanted=null;
            try{
                wanted=WantedPanel.GetInstance();
                if(wanted==null) throw new InvalidOperationException("WantedPanel is unavailable");
                wanted.OpenPictureNotice("断章之影·陆青鱼",640000,poster,new Rect(.15f,.31f,.72f,.48f),finish);
            }catch(Exception ex){
                Debug.LogError("[通缉令] 打开失败："+ex);
                if(wanted!=null && game!=null)wanted.Close();
                // If finish already ran, the normal close path has handled state, so nothing is
                // restored here; otherwise the pause flag is restored only for the same
                // GameManager instance.
                if(!completed){
                    if(game!=null && GameManager.GetInstance()==game)game.isPause=wasPaused;
                    if(menu!=null)menu.activeUI=oldUi;
                    finish();
                }
            }
        }
        public static void OpenIntel(UnityAction returned)
        {
            // Uses useText when it is non-empty, otherwise description, split at blank lines into
            // pages; "A\n\nB\n\n\n\nC" gives the three pages A, B and C because the empty entry is
            // dropped.
            var item=DataUtil.itemDataDic["wb_phase2_intel"];
            WorldBossPreludeScene.MessagePages((string.IsNullOrEmpty(item.useText)?item.description:item.useText).Split(new[]{"\n\n"},StringSplitOptions.RemoveEmptyEntries),returned);
        }
        /// <summary>
        /// Requires MenuPanel and AsidePanel instances; clears the menu's active UI and builds the
        /// whole overlay before attaching the component.
        /// </summary>
        static void Open(Texture texture, string title, UnityAction returned, RenderTexture owned, string description=null)
        {
            MenuPanel.GetInstance().activeUI = null;
            GameObject root=new GameObject("活动图鉴",typeof(RectTransform),typeof(Image),typeof(Canvas));
            root.layer=AsidePanel.GetInstance().gameObject.layer;
            // Parented next to AsidePanel on its layer, placed last and given override sorting at
            // 1000 so it draws above the sibling UI.
            root.transform.SetParent(AsidePanel.GetInstance().transform.parent,false);
            root.transform.SetAsLastSibling();
            var canvas=root.GetComponent<Canvas>();
            canvas.overrideSorting=true; canvas.sortingOrder=1000;
            var rt=root.GetComponent<RectTransform>();
            rt.pivot=new Vector2(.5f,.5f); rt.anchorMax=rt.anchorMin=new Vector2(.5f,.5f);
            rt.sizeDelta=new Vector2(1480,900);
            var background=root.GetComponent<Image>();
            // Copies the look of an AsidePanel child named Main with a sprite and alpha above 0.5;
            // without one the box is near-black.
            var source=AsidePanel.GetInstance().GetComponentsInChildren<Image>(true).FirstOrDefault(i=>i.sprite!=null&&i.color.a>.5f&&i.name=="Main");
            if(source!=null){background.sprite=source.sprite;background.type=source.type;background.color=source.color;background.material=source.material;}
            else background.color=new Color(.04f,.04f,.04f,.98f);
            // First non-null font among AsidePanel texts, or null if none has one.
            var font=AsidePanel.GetInstance().GetComponentsInChildren<Text>(true).Select(t=>t.font).FirstOrDefault(f=>f!=null);
            Label(root.transform,title,font,new Vector2(0,365),new Vector2(1380,120),34);
            var pictureObject=new GameObject("Picture",typeof(RectTransform),typeof(RawImage));
            pictureObject.layer=root.layer;pictureObject.transform.SetParent(root.transform,false);
            var picture=pictureObject.GetComponent<RectTransform>();
            picture.pivot=new Vector2(.5f,.5f);picture.anchorMax=picture.anchorMin=new Vector2(.5f,.5f);
            picture.anchoredPosition=new Vector2(0,-5);
            float ratio=texture==null?1f:(float)texture.width/texture.height;
            // Fits the picture inside 1280x650 while keeping its aspect. With a threshold of about
            // 1.97, a 2048x1024 texture (ratio 2) becomes 1280x640, and a square one becomes
            // 650x650. A null texture uses ratio 1 and leaves the RawImage disabled.
            picture.sizeDelta=ratio>1280f/650f?new Vector2(1280,1280/ratio):new Vector2(650*ratio,650);
            var raw=pictureObject.GetComponent<RawImage>();raw.texture=texture;raw.enabled=texture!=null;
            // With an owned texture, two 52x7 red bars at ±45° form a cross at the picture center.
            if(owned!=null) foreach(var angle in new[]{45f,-45f}){
                var mark=new GameObject("TreasureMark",typeof(RectTransform),typeof(Image)){layer=pictureObject.layer};
                mark.transform.SetParent(pictureObject.transform,false);var markRect=mark.GetComponent<RectTransform>();markRect.pivot=markRect.anchorMin=markRect.anchorMax=new Vector2(.5f,.5f);markRect.sizeDelta=new Vector2(52,7);markRect.localRotation=Quaternion.Euler(0,0,angle);var markImage=mark.GetComponent<Image>();markImage.color=new Color(1,.12f,.06f);markImage.raycastTarget=false;
            }
            // Body text covers the same 1280x650 area as the picture, aligned top-left.
            if (description != null)
            {
                var body = Label(root.transform, description, font, new Vector2(0, -5), new Vector2(1280, 650), 30);
                body.alignment = TextAnchor.UpperLeft;
            }
            Label(root.transform,"A / B 返回",font,new Vector2(0,-400),new Vector2(800,55),32);
            // Fields are set before the first Update; the prior pause value is saved before the
            // pause is forced.
            var panel=root.AddComponent<WorldBossPicturePanel>();
            panel.returned=returned; panel.rendered=owned; panel.openedFrame=Time.frameCount;
            panel.owner=GameManager.GetInstance();
            if(panel.owner!=null){panel.paused=panel.owner.isPause;panel.owner.isPause=true;}
        }
        /// <summary>
        /// Adds a centered, non-raycast Text to parent and returns it so callers can change its
        /// alignment.
        /// </summary>
        static Text Label(Transform parent,string value,Font font,Vector2 position,Vector2 size,int fontSize)
        {
            var go=new GameObject("Label",typeof(RectTransform),typeof(Text)){layer=parent.gameObject.layer};
            go.transform.SetParent(parent,false);var rt=go.GetComponent<RectTransform>();
            rt.pivot=rt.anchorMin=rt.anchorMax=new Vector2(.5f,.5f);rt.anchoredPosition=position;rt.sizeDelta=size;
            var text=go.GetComponent<Text>();text.font=font;text.fontSize=fontSize;text.color=new Color(1,.92f,.7f);text.alignment=TextAnchor.MiddleCenter;text.text=value;text.raycastTarget=false;
            return text;
        }
        void Update()
        {
            if(Time.frameCount<=openedFrame) return;
            var input=InputManager.GetInstance();if(input==null)return;
            if(input.myJoystickController.aBtn.IsClick()||input.myJoystickController.bBtn.IsClick()) Close();
        }
        public void Close()
        {
            var callback=returned;returned=null;
            // Clearing owner here keeps OnDestroy from restoring the pause flag a second time.
            if(owner!=null && GameManager.GetInstance()==owner && !owner.BattleSceneBusy())owner.isPause=paused;
            // Destroy is deferred to the end of the frame, so the callback runs while this object
            // still exists.
            owner=null;Destroy(gameObject);callback?.Invoke();
        }
        /// <summary>
        /// Releases the owned texture and restores the pause flag when the overlay is destroyed
        /// without Close, while owner is still set.
        /// </summary>
        void OnDestroy(){if(rendered!=null){rendered.Release();Destroy(rendered);}if(owner!=null&&GameManager.GetInstance()==owner&&!owner.BattleSceneBusy())owner.isPause=paused;}
        // 只绘制寻宝点附近的地图精灵与图块。
        public static RenderTexture RenderTreasureNeighborhood()
        {
            // Throws if settings are missing or unconfigured, if the floored treasure position is
            // not exactly (90, 15), or if the map is missing; callers must catch.
            var settings=WorldBossPreludeSettings.Load();
            if(settings==null || !settings.treasureConfigured) throw new Exception("寻宝位置尚未准备好");
            if(Mathf.FloorToInt(settings.treasurePosition.x)!=90 || Mathf.FloorToInt(settings.treasurePosition.y)!=15)
                throw new Exception("地图标记与寻宝坐标不一致");
            var map=PrefabUtil.GetGameSceneObj(settings.treasureMap);
            if(map==null) throw new Exception("地图资源未就绪");
            // Copies are placed in root-local coordinates equal to map-local ones, so their layout
            // around the center does not depend on where the root sits.
            var root=new GameObject("TreasureMapCapture");root.transform.position=new Vector3(50000,50000,0);
            RenderTexture target=null;
            try{
            // The capture window is ±14 by ±9 map-local units around the treasure point.
            var center=new Vector2(settings.treasurePosition.x,settings.treasurePosition.y);int copied=0;
            foreach(var spriteRenderer in map.GetComponentsInChildren<SpriteRenderer>(true)){
                if(spriteRenderer.sprite==null || !spriteRenderer.enabled)continue;
                Vector3 local=map.transform.InverseTransformPoint(spriteRenderer.bounds.center);
                // A sprite is kept when its bounds reach the window; with center x 90, a sprite at
                // local x 105 with extent 1.5 passes because 15 ≤ 15.5.
                if(Mathf.Abs(local.x-center.x)>14f+spriteRenderer.bounds.extents.x || Mathf.Abs(local.y-center.y)>9f+spriteRenderer.bounds.extents.y)continue;
                var drawn=new GameObject("MapSprite",typeof(SpriteRenderer));drawn.transform.SetParent(root.transform,false);
                // Map-local position and rotation make the copy sit in the root as it did in the
                // map; scale takes the world scale.
                drawn.transform.localPosition=map.transform.InverseTransformPoint(spriteRenderer.transform.position);
                drawn.transform.localRotation=Quaternion.Inverse(map.transform.rotation)*spriteRenderer.transform.rotation;
                // Layer 30 matches the camera's culling mask, so the camera sees only these
                // copies.
                drawn.transform.localScale=spriteRenderer.transform.lossyScale;drawn.layer=30;
                var render=drawn.GetComponent<SpriteRenderer>();render.sprite=spriteRenderer.sprite;render.sharedMaterial=spriteRenderer.sharedMaterial;
                render.color=spriteRenderer.color;render.flipX=spriteRenderer.flipX;render.flipY=spriteRenderer.flipY;render.sortingOrder=spriteRenderer.sortingOrder;copied++;
            }
            foreach(var tilemap in map.GetComponentsInChildren<Tilemap>(true)){
                // 实际地图可整体旋转；用世界坐标转换 Tilemap 的格子范围，避免直接使用世界坐标索引格子。
                Vector3Int a=tilemap.WorldToCell(map.transform.TransformPoint(new Vector3(center.x-14,center.y-9,0)));
                Vector3Int b=tilemap.WorldToCell(map.transform.TransformPoint(new Vector3(center.x+14,center.y+9,0)));
                var bounds=tilemap.cellBounds;
                // Range is clamped to cellBounds, whose max is exclusive, hence the -1.
                for(int x=Mathf.Max(bounds.xMin,Mathf.Min(a.x,b.x));x<=Mathf.Min(bounds.xMax-1,Mathf.Max(a.x,b.x));x++)
                for(int y=Mathf.Max(bounds.yMin,Mathf.Min(a.y,b.y));y<=Mathf.Min(bounds.yMax-1,Mathf.Max(a.y,b.y));y++){
                    var cell=new Vector3Int(x,y,0);Vector3 local=map.transform.InverseTransformPoint(tilemap.GetCellCenterWorld(cell));
                    // The corner range of a rotated window can include extra cells, so each cell
                    // center is checked again in map-local space.
                    if(Mathf.Abs(local.x-center.x)>14||Mathf.Abs(local.y-center.y)>9)continue;
                    var sprite=tilemap.GetSprite(cell);if(sprite==null)continue;
                    var drawn=new GameObject("MapTile",typeof(SpriteRenderer));drawn.transform.SetParent(root.transform,false);drawn.transform.localPosition=local;drawn.layer=30;
                    // Final tint is the per-cell color times the tilemap color.
                    var render=drawn.GetComponent<SpriteRenderer>();render.sprite=sprite;render.color=tilemap.GetColor(cell)*tilemap.color;
                    var tilemapRenderer=tilemap.GetComponent<TilemapRenderer>();if(tilemapRenderer!=null){render.sharedMaterial=tilemapRenderer.sharedMaterial;render.sortingOrder=tilemapRenderer.sortingOrder;}
                    copied++;
                }
            }
            // With nothing copied this throws, and finally still removes the temporary root.
            if(copied==0) throw new Exception("附近地图图块尚未加载");
            var cameraObject=new GameObject("MapCamera",typeof(Camera));cameraObject.transform.SetParent(root.transform,false);
            cameraObject.transform.localPosition=new Vector3(center.x,center.y,-20);
            // Orthographic size 7.5 gives a view 15 units tall; at 1024x640 (aspect 1.6) it is 24
            // units wide, which fits inside the 28x18 window.
            var camera=cameraObject.GetComponent<Camera>();camera.enabled=false;camera.orthographic=true;camera.orthographicSize=7.5f;camera.nearClipPlane=.1f;camera.farClipPlane=60;
            camera.cullingMask=1<<30;camera.clearFlags=CameraClearFlags.SolidColor;camera.backgroundColor=new Color(.66f,.58f,.38f);
            // The camera is disabled and rendered once by hand, then detached so the returned
            // texture is no longer drawn into.
            target=new RenderTexture(1024,640,16);target.filterMode=FilterMode.Point;target.Create();camera.targetTexture=target;camera.Render();camera.targetTexture=null;
            return target;
            }catch{if(target!=null){target.Release();Destroy(target);}throw;}
            finally{if(Application.isPlaying)Destroy(root);else UnityEngine.Object.DestroyImmediate(root);}
        }
    }
}
