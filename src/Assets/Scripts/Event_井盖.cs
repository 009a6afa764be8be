/*
 * A cover that opens on the first interaction and teleports on later ones. Opening plays its
 * sound, shows spriteArr[1] and moves the object to layer 21. After that, it calls OnTP with locId
 * and tpId.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_井盖 : MonoBehaviour, I_Event
{
    public string locId;
    public string tpId;

    UnityAction onFinish;
    public Sprite[] spriteArr;
    /// <summary>
    /// Kept only on this component and never saved, so the cover starts closed whenever it is
    /// created.
    /// </summary>
    bool isOpen;

    private void Start()
    {
        
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        if (isOpen)
        {
            AudioSEManager.GetInstance().OnPlayerTp();
            GameManager.GetInstance().OnTP(locId, tpId, true);
        }
        else
        {
            GetComponent<AudioSource>().Play();
            // spriteArr needs at least two entries.
            GetComponent<SpriteRenderer>().sprite = spriteArr[1];
            isOpen = true;
            gameObject.layer = 21;
        }
    }
}
