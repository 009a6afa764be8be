/*
 * Plays battle sound effects on the AudioSource of its own GameObject. Other scripts reach it
 * through the static instance set in Awake, so GetInstance returns null before any Awake and the
 * most recently awakened manager afterwards.
 */
using UnityEngine;

/** 支持从其它脚本快速播放声音 */
public class BattleSEManager : MonoBehaviour {
    /** 静态实例访问   */
    public static BattleSEManager GetInstance() {
        return instance;
    }

    /** 静态实例 */
    private static BattleSEManager instance;
    public AudioClip battleWinAC;//战斗胜利
    public AudioClip battleWinBossAC;//战斗胜利BOSS
    public AudioClip battleLoseAC;//战斗败北
    public AudioClip levelupAC;//升级

    //战斗结束
    public void OnBattleEnd(bool isWin, bool isBoss) {
        // A loss plays the lose clip whether or not it was a boss.
        if (isWin) {
            if (isBoss) {
                this.PlaySE(battleWinBossAC);
            } else {
                this.PlaySE(battleWinAC);
            }
        } else {
            this.PlaySE(battleLoseAC);
        }
    }

    //升级
    public void OnLevelUp() {
        this.PlaySE(levelupAC);
    }

    /**
     * 播放器
     */
    public void PlaySE(AudioClip audioClip) {
        // Setting a new clip and calling Play cuts off any sound still playing on this source.
        this.GetComponent<AudioSource>().clip = audioClip;
        this.GetComponent<AudioSource>().Play();
    }


    /**
     * 唤醒管理器
     */
    private void Awake() {
        instance = this;
    }
}
