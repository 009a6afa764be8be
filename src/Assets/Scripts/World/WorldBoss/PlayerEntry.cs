/*
 * Adds the world boss entry button to GnBtnPanel by copying the look of the existing ranking
 * button. Create returns an existing entry unchanged. Otherwise it builds a button with the click
 * listener, a left icon and a red label, then Align centers it horizontally at the ranking
 * button's height. It returns null when the panel or a template cannot be found.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 从游戏已有按钮壳克隆出活动入口，不创建独立屏幕按钮。
    /// </summary>
    public static class WorldBossPlayerEntry
    {
        public const string ObjectName="WorldBossActivityEntry";
        public static GameObject Create(UnityAction open)
        {
            var panel=GameObject.Find("GnBtnPanel");
            if(panel==null)return null;
            var existed=panel.transform.Find(ObjectName);
            // On this path the open argument is ignored, so repeated calls add no more listeners.
            if(existed!=null)return existed.gameObject;
            // 克隆游戏自身排行榜按钮，沿用原按钮的图形、材质和字体。
            var template=panel.GetComponentsInChildren<Button>(true).FirstOrDefault(b=>b.name.StartsWith("Rank")||b.GetComponentInChildren<Text>(true)?.text=="排行榜");
            if(template==null)return null;
            var templateImage=template.GetComponent<Image>();
            var templateText=template.GetComponentInChildren<Text>(true);
            var entry=new GameObject(ObjectName,typeof(RectTransform),typeof(Image),typeof(Button));
            entry.layer=template.gameObject.layer;entry.transform.SetParent(panel.transform,false);
            var image=entry.GetComponent<Image>();
            if(templateImage!=null){
                image.sprite=templateImage.sprite;image.type=templateImage.type;
                image.material=templateImage.material;image.color=templateImage.color;
                image.pixelsPerUnitMultiplier=templateImage.pixelsPerUnitMultiplier;
            }
            var button=entry.GetComponent<Button>();
            button.targetGraphic=image;button.colors=template.colors;button.transition=template.transition;
            button.onClick.AddListener(open);
            // 怪物图标和文字放进原按钮壳内部。
            var monster=new GameObject("Monster",typeof(RectTransform),typeof(Image)){layer=entry.layer};
            monster.transform.SetParent(entry.transform,false);
            var monsterImage=monster.GetComponent<Image>();
            monsterImage.sprite=Resources.Load<Sprite>("WorldBoss/UI/DevilActivity");
            monsterImage.preserveAspect=true;monsterImage.raycastTarget=false;
            var monsterRect=monster.GetComponent<RectTransform>();
            monsterRect.pivot=monsterRect.anchorMin=monsterRect.anchorMax=new Vector2(0f,.5f);
            // Icon is pinned to the left edge, 12 px in and 40x40.
            monsterRect.anchoredPosition=new Vector2(12f,0f);monsterRect.sizeDelta=new Vector2(40f,40f);
            var text=new GameObject("Label",typeof(RectTransform),typeof(Text)){layer=entry.layer};
            text.transform.SetParent(entry.transform,false);
            var label=text.GetComponent<Text>();
            // Falls back to the built-in font when the template has no text.
            label.font=templateText?.font??Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // Size is multiplied by the template's y scale because the entry itself is unscaled;
            // for example, 20 at scale 1.2 gives 24.
            label.fontSize=templateText!=null?Mathf.RoundToInt(templateText.fontSize*template.transform.localScale.y):24;
            label.fontStyle=templateText!=null?templateText.fontStyle:FontStyle.Normal;
            label.color=new Color(1f,.25f,.22f);label.alignment=TextAnchor.MiddleCenter;
            label.text="世界BOSS活动";label.raycastTarget=false;
            label.horizontalOverflow=HorizontalWrapMode.Overflow;
            var textRect=text.GetComponent<RectTransform>();
            textRect.anchorMin=Vector2.zero;textRect.anchorMax=Vector2.one;
            // Label fills the entry except 54 px on the left, which clears the icon (12 + 40), and
            // 12 px on the right.
            textRect.offsetMin=new Vector2(54f,0);textRect.offsetMax=new Vector2(-12f,0);
            Align(entry);
            return entry;
        }
        public static void Align(GameObject entry)
        {
            if(entry==null)return;
            var panel=entry.transform.parent;if(panel==null)return;
            // Matches by name prefix only, so with a template found by caption alone the entry
            // keeps its default layout.
            var template=panel.GetComponentsInChildren<Button>(true).FirstOrDefault(b=>b.name.StartsWith("Rank"));
            if(template==null)return;
            var target=entry.GetComponent<RectTransform>(); var template2=template.GetComponent<RectTransform>();
            // Anchored bottom-center at the template's y, 320 wide, with the template's height
            // multiplied by its y scale.
            target.anchorMax=target.anchorMin=new Vector2(.5f,0); target.pivot=new Vector2(.5f,0);
            target.anchoredPosition=new Vector2(0,template2.anchoredPosition.y);
            target.sizeDelta=new Vector2(320,template2.rect.height*Mathf.Abs(template2.transform.localScale.y));
        }
    }
}
