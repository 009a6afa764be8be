/*
 * When play starts in any scene other than Title, the Title scene is loaded instead.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitializeOnLoad : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        if (SceneManager.GetActiveScene().name == "Title")
        {
            return;
        }
        SceneManager.LoadScene(SceneID.Title);
    }
}
