/*
 * A singleton overlay that flashes briefly. OnFlash shows it and sets a 0.1 s timer, and Update
 * subtracts deltaTime until the timer reaches zero, then hides it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FlashPanel : MonoBehaviour
{

    static FlashPanel instance;

    float timer;

    public static FlashPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // GetInstance returns null until this Awake has run.
        instance = this;
        gameObject.SetActive(false);
    }

    public void OnFlash()
    {
        gameObject.SetActive(true);
        // Calling OnFlash again mid-flash restarts the full 0.1 s.
        timer = 0.1f;
    }

    private void Update()
    {
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            if(timer <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
