/*
 * Keeps a skin crafter NPC and an attendant beside the warehouse NPC while the hunter association
 * scene is active and vehicle skins are enabled. A persistent host created after the first scene
 * load calls Tick every frame. Tick does nothing while the crafter already sits under the current
 * map. Otherwise it clears and rebuilds both NPCs, moving the warehouse NPC one map unit left and
 * putting it back on clear. Talking to the crafter opens the vehicle skin menu and unpauses the
 * game when the menu returns.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossSkinCrafterScene : MonoBehaviour
    {
        /// <summary>
        /// Runs once after the first scene loads. DontDestroyOnLoad keeps the host and its Update
        /// running across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void StartFeature()
        {
            var host = new GameObject("SkinCrafterScene");
            DontDestroyOnLoad(host);
            host.AddComponent<WorldBossSkinCrafterScene>();
        }

        private GameObject npc;
        private GameObject attendant;
        private ActorMoveSpriteSO sprites;
        private NpcControl warehouser;
        /// <summary>
        /// Local position of the warehouse NPC before it was moved; ClearNpcs restores it.
        /// </summary>
        private Vector3 warehouseHome;

        private void Update()
        {
            WorldBossVehicleSkinMenu.CheckSession();
            Tick(GameManager.GetInstance());
        }

        internal void Tick(GameManager gm)
        {
            if (!WorldBossVehicleSkins.Enabled || gm == null ||
                gm.gameSceneRoot == null ||
                gm.activeGameSceneId != "猎人协会")
            {
                ClearNpcs();
                return;
            }
            var map = gm.gameSceneRoot.transform.Find("猎人协会");
            if (map == null)
            {
                return;
            }
            // A crafter still parented to this map means setup is intact. If the map object was
            // replaced, this check fails and setup runs again.
            if (npc != null && npc.transform.parent == map)
            {
                return;
            }
            ClearNpcs();
            if (gm.player == null)
            {
                return;
            }
            var warehouseObject = map.Find("Npc/Warehouser");
            var warehouse = warehouseObject == null ? null :
                warehouseObject.GetComponent<NpcControl>();
            if (warehouse == null || warehouse.spriteArr == null)
            {
                return;
            }
            var center = warehouse.transform.position;
            // Offsets of one map unit left and right, taken through the map's transform so that
            // its scale and rotation apply.
            var left = center + map.TransformVector(Vector3.left);
            var right = center + map.TransformVector(Vector3.right);
            if (!WorldBossPreludeScene.Walkable(map, center,
                    warehouse.gameObject, true) ||
                !WorldBossPreludeScene.Walkable(map, left, null, true) ||
                !WorldBossPreludeScene.Walkable(map, right, null, true))
            {
                // The vendor and her entire three-tile standing path must all
                // be clear. Fail closed rather than placing another NPC on
                // walls or other map objects.
                return;
            }
            // The sprite set is built once, kept across rebuilds and freed in OnDestroy. Texture
            // rows count from the bottom edge, so row 3, the top strip, supplies the downward
            // frames.
            if (sprites == null)
            {
                var texture = Resources.Load<Texture2D>(
                    "VehicleSkins/SkinCrafter");
                if (texture == null)
                {
                    return;
                }
                sprites = ScriptableObject.CreateInstance<ActorMoveSpriteSO>();
                sprites.spriteArrDown = Row(texture, 3);
                sprites.spriteArrLeft = Row(texture, 2);
                sprites.spriteArrRight = Row(texture, 1);
                sprites.spriteArrUp = Row(texture, 0);
            }
            warehouser = warehouse;
            // The home position is saved before the move so that ClearNpcs can put the warehouse
            // NPC back.
            warehouseHome = warehouse.transform.localPosition;
            warehouser.transform.position = left;
            npc = CreateNpc(map, "皮肤合卡师", center, sprites);
            npc.GetComponent<NpcControl>().talkName = "皮肤合卡师";
            npc.AddComponent<WorldBossSkinCrafterTalk>();
            // The attendant reuses the warehouse NPC's sprite set and doesn't turn toward the
            // player when talked to.
            attendant = CreateNpc(map, "协会女接待员", right, warehouse.spriteArr);
            attendant.GetComponent<NpcControl>().facePlayerOnTalk = false;
        }

        /// <summary>
        /// Builds an NPC root on layer 7, tagged Npc, with a 0.75 by 0.75 collider. Its Image child
        /// shows the first downward frame at sorting order 20. Automatic positioning and sprite
        /// switching are turned off, so the NPC stays put facing down.
        /// </summary>
        private static GameObject CreateNpc(Transform map, string name,
            Vector3 point, ActorMoveSpriteSO art)
        {
            var root = new GameObject(name);
            root.transform.SetParent(map, false);
            root.transform.position = point;
            root.layer = 7;
            root.tag = "Npc";
            var image = new GameObject("Image", typeof(SpriteRenderer));
            image.transform.SetParent(root.transform, false);
            image.transform.localPosition = new Vector3(0, 0.0625f, 1);
            var avatar = image.GetComponent<SpriteRenderer>();
            avatar.sprite = art.spriteArrDown[0];
            avatar.sortingOrder = 20;
            var control = root.AddComponent<NpcControl>();
            control.enableAutoPos = control.enableAutoChangeSprite = false;
            control.spriteArr = art;
            control.defaultDirection = Direction.Down;
            root.AddComponent<NpcStep>().direction = Direction.Down;
            root.AddComponent<BoxCollider2D>().size = new Vector2(0.75f, 0.75f);
            return root;
        }

        private void ClearNpcs()
        {
            if (npc != null)
            {
                // Deactivated first because Destroy only takes effect at the end of the frame;
                // this hides the NPC and its collider at once.
                npc.SetActive(false);
                Destroy(npc);
            }
            if (attendant != null)
            {
                attendant.SetActive(false);
                Destroy(attendant);
            }
            npc = attendant = null;
            if (warehouser != null)
            {
                warehouser.transform.localPosition = warehouseHome;
            }
            warehouser = null;
        }

        /// <summary>
        /// Cuts four 32 by 32 pixel frames from one row. At 32 pixels per unit each frame is one
        /// unit square, with a centered pivot.
        /// </summary>
        private static Sprite[] Row(Texture2D texture, int row)
        {
            var result = new Sprite[4];
            for (var column = 0; column < 4; column++)
            {
                result[column] = Sprite.Create(texture,
                    new Rect(column * 32, row * 32, 32, 32),
                    new Vector2(.5f, .5f), 32);
            }
            return result;
        }

        /// <summary>
        /// The frames and the sprite set were created at runtime, so they are destroyed here
        /// explicitly. The loaded texture is left alone.
        /// </summary>
        private void OnDestroy()
        {
            ClearNpcs();
            if (sprites != null)
            {
                foreach (var frames in new[] { sprites.spriteArrDown,
                    sprites.spriteArrLeft, sprites.spriteArrRight,
                    sprites.spriteArrUp })
                {
                    foreach (var frame in frames)
                    {
                        Destroy(frame);
                    }
                }
                Destroy(sprites);
            }
        }
    }

    public sealed class WorldBossSkinCrafterTalk : MonoBehaviour, I_Event
    {
        /// <summary>
        /// Opens the vehicle skin menu and holds done back until that menu returns.
        /// </summary>
        public void ExcuteEvent(UnityAction done)
        {
            WorldBossVehicleSkinMenu.Open(delegate
            {
                // Skin management returns to the town with the player
                // able to walk and interact again.
                var game = GameManager.GetInstance();
                if (game != null)
                {
                    game.isPause = false;
                }
                done?.Invoke();
            });
        }
    }
}
