/*
 * Plays sound effects for game events through one AudioSource and exposes a static instance for
 * global access. Awake stores the instance, so GetInstance returns null before any manager has
 * woken, and the last one to wake wins. Start fetches the AudioSource, so PlaySE needs Start to
 * have run. Each event method passes one clip field to PlaySE; battle start and end choose between
 * two.
 */
using UnityEngine;

public class AudioSEManager : MonoBehaviour
{
    private static AudioSEManager instance;
    public AudioClip okAC;
    public AudioClip cancelAC;
    public AudioClip moveAC;
    public AudioClip tpAC;
    public AudioClip updownAC;
    public AudioClip qianyinAC;
    public AudioClip battleSeBoss;
    public AudioClip battleSeEnemy;
    public AudioClip enemyShowAC;
    public AudioClip enemyDeadAC;
    public AudioClip battleWinAC;
    public AudioClip battleLoseAC;
    public AudioClip escapeAC;
    public AudioClip finishTaskAC;
    public AudioClip levelupAC;
    public AudioClip innAC;
    public AudioClip repairAC;
    public AudioClip choujiangAC;
    public AudioClip jointTeamAC;
    public AudioClip paoAC;
    public AudioClip tpinAC;
    public AudioClip tpoutAC;
    public AudioClip tankMoveAC;
    public AudioClip tankSecondWeaponAC;

    private AudioSource audioSource;

    public static AudioSEManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Assigned in Awake so that other objects' Start methods can already reach the manager.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// PlayOneShot lets clips overlap on the same source instead of replacing the one playing; a
    /// null clip, such as an unassigned field, plays nothing.
    /// </summary>
    public void PlaySE(AudioClip audioClip)
    {
        if (audioClip != null)
        {
            audioSource.PlayOneShot(audioClip);
        }
    }

    public void OnTankSecondWeapon()
    {
        PlaySE(tankSecondWeaponAC);
    }

    public void OnTankMove()
    {
        PlaySE(tankMoveAC);
    }

    public void OnTpOut()
    {
        PlaySE(tpoutAC);
    }

    public void OnTpIn()
    {
        PlaySE(tpinAC);
    }

    public void OnPao()
    {
        PlaySE(paoAC);
    }

    public void OnJoinTeam()
    {
        PlaySE(jointTeamAC);
    }

    public void OnChoujiang()
    {
        PlaySE(choujiangAC);
    }

    public void OnRepair()
    {
        PlaySE(repairAC);
    }

    public void OnInn()
    {
        PlaySE(innAC);
    }

    public void OnLevelUp()
    {
        PlaySE(levelupAC);
    }

    public void OnFinishTask()
    {
        PlaySE(finishTaskAC);
    }

    /// <summary>
    /// true plays the boss clip, false the ordinary enemy clip.
    /// </summary>
    public void OnBattleStart(bool isBoss)
    {
        PlaySE(isBoss? battleSeBoss : battleSeEnemy);
    }

    public void OnBattleEnd(bool isWin)
    {
        PlaySE(isWin ? battleWinAC : battleLoseAC);
    }

    public void OnCursorMove()
    {
        PlaySE(moveAC);
    }

    public void OnCursorOK()
    {
        PlaySE(okAC);
    }

    public void OnCursorCancel()
    {
        PlaySE(cancelAC);
    }

    internal void OnPlayerTp()
    {
        PlaySE(tpAC);
    }

    internal void OnUpdownTank()
    {
        PlaySE(updownAC);
    }

    internal void OnQianyin()
    {
        PlaySE(qianyinAC);
    }

    internal void OnEnemyShow()
    {
        PlaySE(enemyShowAC);
    }

    internal void OnEnemyDead()
    {
        PlaySE(enemyDeadAC);
    }

    internal void OnEscape()
    {
        PlaySE(escapeAC);
    }
}
