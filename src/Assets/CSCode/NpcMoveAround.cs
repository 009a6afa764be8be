/*
 * Makes an NPC wander one grid cell at a time around its starting point. While standing on its
 * target, Update shows the idle frame for the last facing. Every 2 s, GetRandomDire picks one of
 * four directions, discards it if it would leave moveRange, and hands it to Move, which sets a new
 * target only when TransformUtil allows the step. While off target, Update slides toward it and
 * alternates walk frames. A collision with layer 3 sends the target back to lastPos, and nothing
 * advances while GameManager is missing or paused.
 */
using UnityEngine;

public class NpcMoveAround : MonoBehaviour
{
    private int gridSize = 1;
    public float moveSpeed = 5f;

    NpcControl npcContorl;

    float timer;

    Vector3 targetPosition;
    /// <summary>
    /// Cell the NPC left on its last accepted step; OnCollisionEnter2D sends it back here.
    /// </summary>
    Vector3 lastPos;
    public float moveRange=5f;
    string directionRecord = "Down";
    SpriteRenderer spriteRender;
    int currentSpriteIndex;
    float lastSpriteSwitch;  
    float spriteSwitchTime = 0.1f;
    /// <summary>
    /// Spawn position captured in Start; the wander radius is measured from it.
    /// </summary>
    Vector3 startpos;
    void Start()
    {
        startpos = transform.position;
        npcContorl = gameObject.GetComponent<NpcControl>();
        spriteRender = npcContorl.GetSpriteRenderer();
        targetPosition = transform.position;
    }

    void Move(Vector3 direction)
    {
        Vector3 newPosition = new Vector3(transform.position.x + direction.x * gridSize, transform.position.y + direction.y * gridSize, transform.position.z );
        // The check is made on the next cell plus the direction. If it fails, the target is
        // unchanged and the NPC stays put.
        if (TransformUtil.CanMoveForMoveArround(transform.position+ direction, direction))
        {
            targetPosition = newPosition;
            lastPos = transform.position;
        }
    }
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == 3)
        {
            targetPosition = lastPos;
        }
    }

    void UpdateSprite()
    {
        // Only exact axis directions match, so the frame changes only while moving straight along
        // one axis; the walk index alternates between 0 and 1.
        Vector3 dir = (targetPosition - transform.position).normalized;
        if (dir == Vector3.up)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrUp[currentSpriteIndex];
        }
        if (dir == Vector3.down)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrDown[currentSpriteIndex];
        }
        if (dir == Vector3.left)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrLeft[currentSpriteIndex];
        }
        if (dir == Vector3.right)
        {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrRight[currentSpriteIndex];
        }
    }

    /// <summary>
    /// 随机的方向如果距离出生点超过5个则忽略
    /// </summary>
    void GetRandomDire()
    {
        int i = Random.Range(0, 4);
        Vector3 dir = transform.position;
        switch (i)
        {
            case 0: dir += Vector3.up; break;
            case 1: dir += Vector3.down;break;
            case 2: dir += Vector3.left; break;
            case 3: dir += Vector3.right;break;
         }
        // Straight-line distance from spawn. Example: spawn (0,0), NPC at (4,3), distance 5;
        // stepping right gives (5,3), about 5.83 > 5, so the step is skipped and the NPC waits
        // another 2 s.
        if (Vector3.Distance(dir, startpos) > moveRange)
        {
            return;
        }
        if (i == 0)
        {
            // The facing is recorded before Move, so a blocked step still turns the idle sprite
            // toward that direction.
            directionRecord = "Up";
            Move(Vector3.up);
        }
        else if (i == 1)
        {
            directionRecord = "Down";
            Move(Vector3.down);
        }
        else if (i == 2)
        {
            directionRecord = "Left";
            Move(Vector3.left);
        }
        else if (i == 3)
        {
            directionRecord = "Right";
            Move(Vector3.right);
        }
    }


    void Update()
    {
        var gm = GameManager.GetInstance();
        if (gm == null) return;
        if (gm.isPause) return;

        timer += Time.deltaTime;
        // Idle branch: shows frame 0 for directionRecord. The timer keeps running while walking,
        // so a new pick can happen right after arrival if 2 s have already passed.
        if (transform.position == targetPosition)
        {
            switch (directionRecord)
            {
                case "Up":
                    spriteRender.sprite = npcContorl.spriteArr.spriteArrUp[0];
                    break;
                case "Left":
                    spriteRender.sprite = npcContorl.spriteArr.spriteArrLeft[0];
                    break;
                case "Down":
                    spriteRender.sprite = npcContorl.spriteArr.spriteArrDown[0];
                    break;
                case "Right":
                    spriteRender.sprite = npcContorl.spriteArr.spriteArrRight[0];
                    break;
            }
            if (timer >= 2)
            {
                timer = 0f;
                GetRandomDire();
            }
        }
        else
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
            // Walk frames switch every 0.1 s of game time, independent of move speed.
            if (Time.time - lastSpriteSwitch > spriteSwitchTime)
            {
                lastSpriteSwitch = Time.time;
                currentSpriteIndex = (currentSpriteIndex + 1) % 2;
                UpdateSprite();
            }
        }
    }
}
