/*
 * Implements a note with no saved state. Its sprites cycle every 0.3 s, and reading it starts this
 * object's talk, then deactivates the object when the talk ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class Event_MapNote2 : MonoBehaviour, I_Event
{
    UnityAction onFinish;
    public Sprite[] spriteArr;
    int spriteIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
    }

    float timer = 0;

    void FixedUpdate()
    {
        timer += Time.deltaTime;
        if (timer > 0.3f)
        {
            timer = 0;
            spriteIndex++;
            // Wraps the index back to 0 after the last sprite.
            spriteIndex %= spriteArr.Length;
            GetComponent<SpriteRenderer>().sprite = spriteArr[spriteIndex];
        }
    }

    public void ExcuteEvent(UnityAction onFinish)
    {
        TalkManager.GetInstance().StartTalk(gameObject, () =>
        {
            gameObject.SetActive(false);
        });
    }
}
