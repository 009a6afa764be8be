/*
 * Checks candidate map points against exit triggers and walkability. Cache collects world-space
 * bounds of a map's exit colliders, and AwayFromExit measures point-to-box distance against them.
 * CanApproach adds the walk check and a key-step lookup, while SafeForNpc also needs a wider
 * clearance and at least one approachable neighbor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
namespace TorsaVia.WorldBoss
{
    public static class WorldBossPlacement
    {
        static Transform cachedMap;
        static readonly List<Bounds> exits=new List<Bounds>();
        static void Cache(Transform map)
        {
            // Bounds are rebuilt only when a different map reference is passed.
            if(cachedMap==map)return;
            cachedMap=map;exits.Clear();if(map==null)return;
            foreach(var trigger in map.GetComponentsInChildren<Collider2D>(true))
            {
                // Exits are colliders carrying TpsiteControl or sitting on layer 10.
                if(trigger.GetComponent<TpsiteControl>()==null && trigger.gameObject.layer!=10)continue;
                if(!(trigger is BoxCollider2D box)){exits.Add(trigger.bounds);continue;}
                // Each box corner is transformed separately, so a rotated or scaled box yields an
                // axis-aligned box enclosing it.
                var half=box.size*.5f;var offset=box.offset;
                var bounds=new Bounds(trigger.transform.TransformPoint(offset-half),Vector3.zero);
                bounds.Encapsulate(trigger.transform.TransformPoint(offset+new Vector2(half.x,-half.y)));
                bounds.Encapsulate(trigger.transform.TransformPoint(offset+half));
                bounds.Encapsulate(trigger.transform.TransformPoint(offset+new Vector2(-half.x,half.y)));
                exits.Add(bounds);
            }
        }
        public static bool AwayFromExit(Transform map,Vector3 point,float clearance)
        {
            if(map==null)return false;Cache(map);
            foreach(var exit in exits){
                // Distance to the box is zero inside it; for exit x 2..4 and point x 5, dx is 1,
                // which fails the 1.4 clearance.
                float dx=Mathf.Max(exit.min.x-point.x,0,point.x-exit.max.x),dy=Mathf.Max(exit.min.y-point.y,0,point.y-exit.max.y);
                if(dx*dx+dy*dy<clearance*clearance)return false;
            }
            return true;
        }
        public static bool CanApproach(Transform map,Vector3 point,GameObject self=null)
        { return AwayFromExit(map,point,.4f)
                 && WorldBossPreludeScene.Walkable(map,point,self,true)
                 && TransformUtil.GetKeyAStepObj(point)==null; }
        // NPC 仍需要完整避开入口，并且至少有一个相邻点能让玩家触发提醒。
        public static bool SafeForNpc(Transform map,Vector3 point,GameObject self=null)
        { if(TransformUtil.GetKeyAStepObj(point)!=null || !AwayFromExit(map,point,1.4f)
                 || !WorldBossPreludeScene.Walkable(map,point,self,false))return false;
          // One approachable neighbor out of the four unit steps is enough.
          foreach(var d in new[]{Vector3.up,Vector3.right,Vector3.down,Vector3.left}){var p=point+d;if(CanApproach(map,p,self))return true;}
          return false; }
    }
}
