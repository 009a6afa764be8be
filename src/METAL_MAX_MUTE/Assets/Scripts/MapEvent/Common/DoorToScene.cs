/*
 * On entering, it pauses the game and stops the player's movement and direction input.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DoorToScene : MonoBehaviour {

    public string toSceneName;
    public AudioClip doorAC;

    internal void OnEnter() {
        GameManager.GetInstance().isPause = true;
        PlayerControl.GetInstance().StopMove();
        PlayerControl.GetInstance().ReleaseDirection();
    }

}
