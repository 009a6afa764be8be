/*
 * Swaps the sprite on this object's Image or SpriteRenderer for the entry of sprites at the given
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteHelper : MonoBehaviour
{
    public Sprite[] sprites;
    public void SetImage(int index)
    {
        transform.GetComponent<Image>().sprite = sprites[index];
    }

    public void SetSpriteRenderer(int index)
    {
        transform.GetComponent<SpriteRenderer>().sprite = sprites[index];
    }
}
