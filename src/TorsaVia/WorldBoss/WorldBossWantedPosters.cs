/*
 * Places at most one extra wanted poster on a town map and opens the wanted panel when the
 * poster's event runs. The static current and currentMap hold the poster and its map; Tick places
 * nothing while a poster exists, and Clear removes it when the feature is off, game state is
 * missing or the active map changes. The placed object carries this component, whose ExcuteEvent
 * opens the panel and unpauses the game when the panel closes.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace TorsaVia.WorldBoss
{
    // 世界BOSS悬赏令：沿用游戏的 Event_WantedImage 表现层，替换正面图和自动显示。
    // 只作用于现有坐标系中的城镇原版悬赏令，不改动地图文件。
    public sealed class WorldBossWantedPosters : MonoBehaviour, I_Event
    {
        private static GameObject current;
        private static string currentMap;

        public static void Tick(GameManager game, bool enabled)
        {
            if (!enabled || game == null || game.player == null || game.gameSceneRoot == null)
            {
                Clear();
                return;
            }
            if (currentMap != game.activeGameSceneId) Clear();
            // Nothing is placed while a poster exists, while the game is paused or while a battle
            // scene is busy.
            if (current != null || game.isPause || game.BattleSceneBusy()) return;
            string map = game.activeGameSceneId;
            // Only maps whose id contains one of the listed town names qualify.
            if (!new[]{"拉多","麦基","波布","奥多","罗克","弗里","伊尔","猎人"}
                .Any(map.Contains)) return;
            Transform root = game.gameSceneRoot.transform.Find(map);
            if (root == null) return;
            // Boards are tried from left to right by x, and for each board the right, left and
            // upper neighbour spots in that order; the first spot with a walkable neighbour and no
            // layer-7 collider other than the board's own is used, and the method returns at once.
            foreach (Event_WantedImage board in root.GetComponentsInChildren<Event_WantedImage>(true).OrderBy(b=>b.transform.position.x))
            {
                SpriteRenderer art = board.GetComponentInChildren<SpriteRenderer>();
                if (art==null || art.sprite==null) continue;
                foreach (Vector3 offset in new[]{Vector3.right,Vector3.left,Vector3.up})
                {
                    Vector3 at=board.transform.position+offset;
                    if (new[]{Vector3.down,Vector3.left,Vector3.right,Vector3.up}.Any(
                        d=>WorldBossPreludeScene.Walkable(root,at+d,null,false)
                    ) && !Physics2D.OverlapBoxAll(at,new Vector2(.55f,.55f),0).Any(
                        h=>h!=null && h.gameObject.layer==7
                            && !h.transform.IsChildOf(board.transform)
                    ))
                    {
                        current=new GameObject("断章之影悬赏令");
                        current.transform.SetParent(root,true);
                        current.transform.position=at;
                        current.tag=board.tag;current.layer=board.gameObject.layer;
                        GameObject go=new GameObject("Image",typeof(SpriteRenderer));
                        go.transform.SetParent(current.transform,false);
                        go.transform.position=art.transform.position+offset;
                        go.transform.rotation=art.transform.rotation;
                        go.transform.localScale=art.transform.lossyScale;
                        SpriteRenderer r=go.GetComponent<SpriteRenderer>();
                        r.sprite=art.sprite;r.sharedMaterial=art.sharedMaterial;
                        // One sorting order above the original, so the copy draws over it where
                        // they overlap.
                        r.sortingLayerID=art.sortingLayerID;r.sortingOrder=art.sortingOrder+1;
                        r.color=new Color(1f,.83f,.58f);
                        BoxCollider2D collider=current.AddComponent<BoxCollider2D>();
                        // A trigger collider marks the spot without blocking movement.
                        collider.size=new Vector2(.75f,.75f);collider.isTrigger=true;
                        current.AddComponent<WorldBossWantedPosters>();
                        currentMap=map;return;
                    }
                }
            }
        }

        private static void Clear()
        {
            // Destroy removes the object later, but the reference is cleared at once so the next
            // Tick can place a new poster.
            if (current!=null) Destroy(current);
            current=null;currentMap=null;
        }

        public void ExcuteEvent(UnityAction done)
        {
            GameManager game=GameManager.GetInstance();
            WorldBossPicturePanel.OpenWanted(delegate {
                // The game is unpaused only if the same GameManager instance is still current;
                // done is called either way.
                if(game!=null && GameManager.GetInstance()==game)game.isPause=false;
                if(done!=null)done();
            });
        }
    }
}
