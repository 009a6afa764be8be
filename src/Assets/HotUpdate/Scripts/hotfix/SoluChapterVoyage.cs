/*
 * Plays a scripted boat crossing from voyage data. Begin creates a persistent runner, guarded by a
 * static flag so only one crossing runs at a time. The runner teleports to a fixed map and waits
 * for the black panel to close. It then locks player control and the story flag, hides party
 * renderers and disables the CameraFollow component. Next it steps a boat sprite one cell per
 * movement command while holding the camera on it. Afterward it records the step count, restores
 * everything, teleports to the destination and invokes finish, and the finally block always tears
 * the runner down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>索鲁船：按航行脚本从源岸行到新岸。</summary>
public sealed class SoluChapterVoyage : MonoBehaviour
{
    private static bool active; private int from; private string destination, anchor; private UnityEngine.Events.UnityAction finish;
    public static bool Active { get { return active; } }
    /// <summary>
    /// A second call while a crossing runs is ignored; DontDestroyOnLoad keeps the runner alive
    /// through the teleports.
    /// </summary>
    public static void Begin(int from, string destination, string anchor, UnityEngine.Events.UnityAction finish)
    { if (active) return; active = true; var go=new GameObject("SoluChapterVoyage"); DontDestroyOnLoad(go); var c=go.AddComponent<SoluChapterVoyage>(); c.from=from; c.destination=destination; c.anchor=anchor; c.finish=finish; c.StartCoroutine(c.Travel()); }
    private IEnumerator Travel()
    {
        var gm=GameManager.GetInstance(); bool done=false; try {
        // from equal to 163 uses the wuge-return anchor, any other value uses entry.
        gm.OnTP("索鲁镇周边", from == 163 ? "wuge-return" : "entry", true);
        gm.isPause=true; while(BlackPanel.GetInstance().gameObject.activeInHierarchy) yield return null;
        // Prior operate and story values are kept so Restore puts back what was there, not fixed
        // defaults.
        partyControl=gm.player.GetComponent<PlayerContorlNew>(); priorOperate=partyControl.canOperate; partyControl.canOperate=false; partyControl.SwitchMoveable(false); gm.isPause=true; story=StoryHelper.GetInstance(); priorStory=story.isStorying; story.isStorying=true;
        // Each renderer's own enabled state is stored in hidden so Restore can return it exactly;
        // null followers are skipped.
        foreach(var o in gm.teamFollower.Concat(new[]{gm.player})){ if(o==null) continue; foreach(var r in o.GetComponentsInChildren<Renderer>()){ hidden[r]=r.enabled; r.enabled=false; } }
        camera=gm.gameSceneCamera.GetComponent<Camera>(); follow=camera.GetComponents<MonoBehaviour>().FirstOrDefault(x=>x.GetType().Name=="CameraFollow"); if(follow!=null){ followEnabled=follow.enabled; follow.enabled=false; }
        // from 163 selects voyage id 10, other values 11; Single throws unless exactly one
        // matches, and the finally still cleans up.
        var runtime=FindObjectOfType<SoluChapterRuntime>(); var voyage=WugeVillageStory.Source["voyages"].Single(v=>(int)v["id"]==(from==163?10:11));
        // Cell to local position: x is cell minus 95 plus .5, y is the negated cell minus 50, less
        // .5; e.g. cell (100,60) gives (5.5,-10.5,-1).
        boat=new GameObject("OriginalRiverBoat"); boat.transform.SetParent(runtime.transform,false); boat.transform.localPosition=new Vector3((int)voyage["sourceCell"][0]-95+.5f,-((int)voyage["sourceCell"][1]-50)-.5f,-1f);
        var sr=boat.AddComponent<SpriteRenderer>(); sr.sortingOrder=50; var art=SoluChapterRuntime.CreateArt("SoluChapter/Art/Characters/交通工具-大船",owned); sr.sprite=art.spriteArrRight[0]; Focus();
        var steps=voyage["commands"].First(x=>(int)x["code"]==209)["parameters"][1]["list"]; int steps_done=0;
        // Codes 1 to 4 move one cell down, left, right or up; other codes are skipped and not
        // counted in steps_done.
        foreach(var step in steps){ int code=(int)step["code"]; Vector3 delta=code==1?Vector3.down:code==2?Vector3.left:code==3?Vector3.right:code==4?Vector3.up:Vector3.zero; if(delta==Vector3.zero) continue; var sprites=code==1?art.spriteArrDown:code==2?art.spriteArrLeft:code==3?art.spriteArrRight:art.spriteArrUp; var start=boat.transform.localPosition; float st=Time.realtimeSinceStartup;
            // Each step lasts 0.14 s of real time, so timeScale has no effect; the sprite changes
            // every 0.035 s, four frames per step, and pause is reasserted each frame.
            while(Time.realtimeSinceStartup-st<.14f){ float e=Time.realtimeSinceStartup-st; boat.transform.localPosition=Vector3.Lerp(start,start+delta,e/.14f); sr.sprite=sprites[(int)(e/.035f)%sprites.Length]; gm.isPause=true; Focus(); yield return null; }
            // Setting the exact target removes any leftover from the last Lerp frame.
            boat.transform.localPosition=start+delta; sr.sprite=sprites[0]; Focus(); steps_done++; }
        // done is set before finish runs, so Finish does not unpause or re-enable movement a
        // second time.
        var party=SaveManager.GetSavePlayer(); string progress_key=from==163 ? "wuge-voyage-out-steps" : "wuge-voyage-return-steps"; party.UpdateEventStat(progress_key, steps_done); Restore(); gm.isPause=false; gm.OnTP(destination, anchor, true); WugeVillageStory.Save(); done=true; finish?.Invoke();
        } finally { Finish(gm, done); }
    }
    /// <summary>
    /// The camera sits half a cell left of the boat and keeps its own z.
    /// </summary>
    private void Focus(){ camera.transform.position=new Vector3(boat.transform.position.x-.5f,boat.transform.position.y,camera.transform.position.z); }
    private void Restore(){ if(partyControl!=null){ partyControl.canOperate=priorOperate; partyControl.SwitchMoveable(true);} if(story!=null) story.isStorying=priorStory; partyControl=null; story=null; foreach(var kv in hidden) if(kv.Key!=null) kv.Key.enabled=kv.Value; hidden.Clear(); if(follow!=null) follow.enabled=followEnabled; follow=null; if(boat!=null) Destroy(boat); boat=null; foreach(var o in owned) if(o!=null) Destroy(o); owned.Clear(); }
    /// <summary>
    /// On an aborted run it also unpauses and re-enables movement; Restore has already cleared its
    /// fields, so the second call here changes nothing.
    /// </summary>
    private void Finish(GameManager gm, bool done){ Restore(); active=false; if(!done && gm!=null){ gm.isPause=false; var p=gm.player; if(p!=null) p.GetComponent<PlayerContorlNew>().SwitchMoveable(true);} Destroy(gameObject); }
    private readonly List<UnityEngine.Object> owned=new List<UnityEngine.Object>(); private readonly Dictionary<Renderer,bool> hidden=new Dictionary<Renderer,bool>();
    private GameObject boat; private Camera camera; private MonoBehaviour follow; private bool followEnabled;
    private PlayerContorlNew partyControl; private StoryHelper story; private bool priorOperate, priorStory;
}
