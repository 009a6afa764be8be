/*
 * Plays a door-opening sprite animation, then walks the player onto the door's position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DoorControl : MonoBehaviour {
    public Sprite[] spriteArr;

    private SpriteRenderer spriteRenderer;

    public AudioClip openAC;

    public string toSceneName;

    void Start() {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update() {

    }

    /// <summary>
    /// Pauses the game and stops the player first; making the circle collider a trigger stops it
    /// from physically blocking the player.
    /// </summary>
    internal void OnDoorOpen() {
        GameManager.GetInstance().isPause = true;
        PlayerControl.GetInstance().StopMove();

        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        StartCoroutine(DoorOpenCoroutine());
    }

    private IEnumerator DoorOpenCoroutine() {
        int index = 0;
        // All frames share 0.1 seconds in total, so four sprites show for 0.025 seconds each.
        float deltaTime = 0.1f / spriteArr.Length;
        float time = 0;
        while (index < spriteArr.Length) {
            spriteRenderer.sprite = spriteArr[index++];
            yield return new WaitForSeconds(deltaTime);
            time = time + deltaTime;
        }
        // After the last frame the player walks to the door, and its direction is released on
        // arrival.
        PlayerControl.GetInstance().GoToPoint(transform.position, delegate () {
            PlayerControl.GetInstance().ReleaseDirection();
        });
        yield return new WaitForSeconds(Time.deltaTime);
    }

}
