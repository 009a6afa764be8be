/*
 * Makes an NPC walk on the spot. Every 0.5 s while the game is not paused, it alternates between
 * frames 0 and 1 of the sprite set for its fixed direction, taken from the NpcControl on the same
 * object.
 */
using UnityEngine;

public class NpcStep : MonoBehaviour
{
    public float moveSpeed = 5f;

    NpcControl npcContorl;
 
    public Direction direction;

    SpriteRenderer spriteRender;
    int currentSpriteIndex;
    float timer;
    void Start()
    {
        npcContorl = gameObject.GetComponent<NpcControl>();
        spriteRender = npcContorl.GetSpriteRenderer();
    }

    void UpdateSprite()
    {
        // The index flips before drawing, so the first update shows frame 1.
        currentSpriteIndex = (currentSpriteIndex + 1) % 2;
        if (direction == Direction.Up)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrUp[currentSpriteIndex];
        }
        if (direction == Direction.Down)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrDown[currentSpriteIndex];
        }
        if (direction == Direction.Left)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrLeft[currentSpriteIndex];
        }
        if (direction == Direction.Right)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrRight[currentSpriteIndex];
        }
    }

    void Update()
    {
        var gm = GameManager.GetInstance();
        if (gm == null) return;
        if (gm.isPause) return; 
        timer += Time.deltaTime;
        if (timer > 0.5f)
        {
            timer = 0f;
            UpdateSprite();
        }
    }
}
