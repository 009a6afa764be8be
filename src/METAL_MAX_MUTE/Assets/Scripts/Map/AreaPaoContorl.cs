/*
 * A polygon trigger zone that shells the player. While a collider is inside and the game is
 * neither paused nor over, every half second it picks a random point near the player and drops
 * animObj there if the point lies in the polygon. When the effect's animation ends, the effect is
 * destroyed and damage is applied, and a false result from OnGetMapDamage pauses the game. A
 * nonzero stage of controlEventId disables it.
 */
using UnityEngine;

public class AreaPaoContorl : MonoBehaviour {
    public string controlEventId;
    private int eventStat;
    public int damage = 500;
    public GameObject animObj;
    private PolygonCollider2D polygonCollider2D;

    private bool isInArea = false;

    private float timer = 0f;

    // Start is called before the first frame update
    void Start() {
        polygonCollider2D = GetComponent<PolygonCollider2D>();
        RefreshByEvent();
    }

    public void RefreshByEvent() {
        if (string.IsNullOrEmpty(controlEventId)) {
            return;
        }
        eventStat = SaveManager.GetSavePlayer().GetEventStat(controlEventId);
        // Enabled only at stage 0, so Update, and with it the shelling, stops once the event
        // advances; call RefreshByEvent again after a stage change.
        GetComponent<AreaPaoContorl>().enabled = (eventStat == 0);
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        isInArea = true;
    }

    private void OnTriggerExit2D(Collider2D collision) {
        isInArea = false;
    }

    // Update is called once per frame
    public void Update() {
        if (!isInArea) {
            return;
        }
        if (GameManager.GetInstance().isPause) {
            return;
        }
        if(polygonCollider2D == null) {
            return;
        }
        timer += Time.deltaTime;
        if (timer < 0.5f) {
            return;
        }
        if (!GameManager.GetInstance().IsAlive()) {
            return;
        }
        timer = 0;

        Vector2 pos = TransformUtil.GetPlayerAroundRandomPos();
        // A point outside the polygon is dropped without retry, so that half second passes with no
        // shot.
        if (polygonCollider2D.OverlapPoint(pos)) {
            GameObject go = GameObject.Instantiate(animObj);
            Transform player = GameManager.GetInstance().player.transform;
            go.transform.position = pos;
            AudioSEManager.GetInstance().OnPao();
            go.transform.GetChild(0).GetComponent<I_Anim>().AnimStart(delegate ()     //动画结束 击杀
            {
                go.gameObject.SetActive(false);
                GameObject.Destroy(go);
                if(!GameManager.GetInstance().OnGetMapDamage(damage)) {
                    GameManager.GetInstance().isPause = true;
                }
            });
        }
    }
}
