/*
 * A single light object that is moved to a position and shown or hidden. Awake stores the instance
 * and hides the object, so GetInstance returns null until that Awake has run.
 */
using UnityEngine;

public class JiakechongBigLight : MonoBehaviour
{
    private static JiakechongBigLight instance;
    public static JiakechongBigLight GetInstance() { return instance; }
    private void Awake() { instance = this; gameObject.SetActive(false); }

    public void Open(Vector3 pos)
    {
        transform.position = pos;
        gameObject.SetActive(true);
    }

    public void Close() { gameObject.SetActive(false); }
}
