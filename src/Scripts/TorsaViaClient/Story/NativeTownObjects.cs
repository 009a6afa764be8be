/*
 * Instantiates a town layout's interactive objects under a parent transform, validating each
 * entry's grid cell first and throwing on the first bad entry. The kind string chooses how each
 * object is made. Doors, arrivals and computers come from prefabs, and wanted notices are built by
 * hand with colliders and notice data. Every other kind becomes a chest with closed and open
 * sprites. Each object is then named by its id and positioned from its column, row and height.
 */
using System;
using UnityEngine;
public static class NativeTownObjects {
    public static void Build(YierTownMap map, Transform parent) {
        var layout=map.Layout;
        if(layout?.objects==null) return;
        foreach(var item in layout.objects){
            // An item spans height rows downward from its row, so row + height must not exceed the
            // layout height. In a height-10 layout, row 8 with height 2 passes but row 9 with
            // height 2 throws. Only the column itself is checked against the width.
            if(item==null||item.col<0||item.row<0||item.col>=layout.width
                ||item.row+item.height>layout.height||item.height<1)
                throw new InvalidOperationException("城镇交互位置无效："+layout.mapId);
            GameObject go;
            if(item.kind=="door")
                go=UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/EventObj/Gate"),parent);
            else if(item.kind=="arrival")
                go=UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/EventObj/TpComputerSite"),parent);
            else if(item.kind=="computer"){
                go=UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/EventObj/TpComputer"),parent);
                // Only the renderer is disabled, so the prefab's other components stay in place.
                go.GetComponent<SpriteRenderer>().enabled=false;
            } else if(item.kind=="wanted"){
                go=new GameObject(item.id); go.transform.SetParent(parent,false); go.layer=12;
                go.AddComponent<BoxCollider2D>().size=Vector2.one*.5f;
                var w=go.AddComponent<Event_WantedImage>();
                w.wantedId=item.wantedId; w.noticeDescription=item.noticeDescription;
                w.noticeTitle=item.noticeTitle; w.noticeArt=item.noticeArt; w.noticeGold=item.noticeGold;
                // A negative interactionRow, or one equal to row, means no separate counter.
                // Otherwise a child trigger carrying copies of the same notice fields is offset by
                // row - interactionRow. For example, row 4 with interactionRow 6 puts it 2 units
                // lower.
                if(item.interactionRow>=0&&item.interactionRow!=item.row){
                    var counter=new GameObject("CounterNotice"); counter.transform.SetParent(go.transform,false);
                    counter.transform.localPosition=new Vector3(0,item.row-item.interactionRow,0);
                    counter.layer=12; var collider=counter.AddComponent<BoxCollider2D>();
                    collider.size=Vector2.one*.8f; collider.isTrigger=true;
                    var copy=counter.AddComponent<Event_WantedImage>();
                    copy.wantedId=w.wantedId; copy.noticeTitle=w.noticeTitle; copy.noticeArt=w.noticeArt;
                    copy.noticeDescription=w.noticeDescription; copy.noticeGold=w.noticeGold;
                }
            } else {
                go=UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/EventObj/Chest"),parent);
                var chest=go.GetComponent<Event_Chest>();
                // Every unmatched kind, including unknown ones, becomes a chest, and its message
                // falls back to the drawer text.
                chest.chestName=item.kind=="fridge"?"打开了冰箱":item.kind=="wardrobe"?"检查了衣柜":item.kind=="sink"?"检查了洗手柜":item.kind=="stove"?"检查了灶台柜":"打开了抽屉";
                // Gold of 0 or less sets the item id to the literal "null" and the count to that
                // gold value.
                chest.getItemId=item.gold>0?"gold":"null"; chest.getItemNum=item.gold;
                var closed=Resources.Load<Sprite>(item.closedSprite); var open=Resources.Load<Sprite>(item.openSprite);
                if(closed==null||open==null)throw new InvalidOperationException("原家具开关图片缺失："+layout.mapId+"/"+item.id);
                chest.spriteArr=new[]{closed,open}; go.GetComponent<SpriteRenderer>().sprite=closed;
                // Collider height follows the item's row span, less a small margin, matching the
                // centring used for placement below.
                go.GetComponent<BoxCollider2D>().size=new Vector2(.9f,item.height-.1f);
            }
            go.name=item.id;
            // x is the cell centre. y is the negated row minus half the height, which centres a
            // multi-row item over its rows, so row 2 with height 2 gives y -3.
            go.transform.localPosition=new Vector3(item.col+.5f,-item.row-item.height*.5f,0);
        }
    }
}
