/*
 * Moves an NPC one grid cell at a time toward the player, and starts a boss battle once it is
 * within 1.5 units of a player who is standing still. Update first waits out a cooldown. Whenever
 * the NPC stands on its target, it shows the standing frame for the last direction and asks
 * GetMoveDire for the next step; between cells it slides with MoveTowards and cycles four walk
 * frames. Move sets the next target cell, and a collision with layer 3 sends the NPC back to the
 * cell it left. Winning the battle stores event state 1, which makes Start hide the NPC on later
 * loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 追随玩家的npc
/// </summary>
public class NpcChaser : MonoBehaviour {
    //移动速度
    public float moveSpeed = 5f;
    

    //敌人组
    public GameObject enemyGroup;
    private NpcControl npcContorl;
    private float timer;
    /// <summary>
    /// Cell the NPC is sliding toward; when it equals the current position the NPC is idle and
    /// picks its next step.
    /// </summary>
    private Vector3 targetPosition;
    /// <summary>
    /// Cell the NPC left on its last accepted step; the collision handler turns it back into the
    /// target.
    /// </summary>
    private Vector3 lastPos;
    private SpriteRenderer spriteRender;
    /// <summary>
    /// Cycles 0..3 in Update, so each direction's sprite array needs at least four frames.
    /// </summary>
    private int currentSpriteIndex; //当前帧的索引
    private float lastSpriteSwitch; //上次切换帧的时间
    private int gridSize = 1; //网格大小
    //行动cd
    private float activeCD = 2f;
    /// <summary>
    /// One of Up, Down, Left or Right; chooses the standing frame shown while idle.
    /// </summary>
    private string directionRecord = "Down";
    private float spriteSwitchTime = 0.1f; // 帧切换的时间间隔
    private string eventId;
    // Use this for initialization
    void Start () {
        // The event id keys this NPC's saved state; a stored 1 means it was already beaten, so it
        // is hidden and the rest of setup is skipped.
        eventId = GameManager.GetInstance().GetEventId(gameObject);
        if (SaveManager.GetSavePlayer().GetEventStat(eventId) == 1) {
            gameObject.SetActive(false);
            return;
        }
        npcContorl = gameObject.GetComponent<NpcControl>();
        spriteRender = npcContorl.GetSpriteRenderer();
        // Starting with the target on the current cell makes the first active Update treat the NPC
        // as idle and plan a step.
        targetPosition = transform.position;
    }

    private void Move(Vector3 direction) {
        // 计算新的目标位置
        Vector3 newTargetPosition = new Vector3(transform.position.x + direction.x * gridSize, transform.position.y + direction.y * gridSize, transform.position.z);

        // 检查目标位置是否可行走
        if (TransformUtil.CanMoveNpcChaser(transform.position + direction)) {
            // Only an accepted step updates lastPos, so a rejected step keeps the previous
            // fallback cell.
            targetPosition = newTargetPosition;
            lastPos = transform.position;
        }
    }

    //对方接触非可走路径时
    public void OnCollisionEnter2D(Collision2D collision) {
        // Touching an object on layer 3 mid-step redirects the slide back to lastPos.
        if (collision.gameObject.layer == 3) {
            targetPosition = lastPos;
        }
    }

    private void UpdateSprite() {
        //上下左右
        Vector3 direction = (targetPosition - transform.position).normalized;

        if (direction == Vector3.up) {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrUp[currentSpriteIndex];
        } else if (direction == Vector3.down) {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrDown[currentSpriteIndex];
        }

        if (direction == Vector3.left) {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrLeft[currentSpriteIndex];
        }

        if (direction == Vector3.right) {
            spriteRender.sprite = npcContorl.spriteArr.spriteArrRight[currentSpriteIndex];
        }
    }

    //寻找玩家位置并计算理应移动位置
    private void GetMoveDire() {
        List<string> record = new List<string>();
        GameObject player = GameManager.GetInstance().player;
        if (player == null) {
            return;
        }
        PlayerContorlNew playerContorlNew = player.GetComponent<PlayerContorlNew>();
        // Contact needs the player within 1.5 units (adjacent cells are 1 apart) and not mid-move.
        if (Vector3.Distance(transform.position, GameManager.GetInstance().player.transform.position) <= 1.5f && 
            !playerContorlNew.isMovingFlag) {
            // Pausing stops this Update loop until isPause is cleared elsewhere. On a win the NPC
            // is hidden and event state 1 saved; on a loss the 2-second cooldown restarts. Both
            // outcomes call the player's InitStepForEnemy.
            GameManager.GetInstance().isPause = true;
            BattleParam.isBoss = true;
            BattleParam.onWinBattleAction = () => {
                playerContorlNew.InitStepForEnemy();
                gameObject.SetActive(false);
                SaveManager.GetSavePlayer().UpdateEventStat(eventId, 1);

            };
            BattleParam.onLoseBattleAction = () => {
                playerContorlNew.InitStepForEnemy();
                activeCD = 2f;
            };
            GameManager.GetInstance().OnBattleForEnemyGroup(enemyGroup);
            return;
        }
        // Each axis where the player is more than 0.1 units away adds one candidate; e.g. player
        // at (+3, +0.05) gives only Right, and player at (+2, -2) gives Right and Down.
        float deltaX = player.transform.position.x - this.transform.position.x;
        if (deltaX > 0.1f) {
            record.Add("Right");
        } else if (deltaX < -0.1f) {
            record.Add("Left");
        }

        float deltaY = player.transform.position.y - this.transform.position.y;
        if (deltaY > 0.1f) {
            record.Add("Up");
        } else if (deltaY < -0.1f) {
            record.Add("Down");
        }
        //没有要移动的方向
        if (record.Count == 0) {
            return;
        }

        //随机选出要移动的方向
        int index = Random.Range(0, record.Count);
        directionRecord = record[index];


        if (directionRecord.Equals("Up")) {
            Move(Vector3.up);
        } else if (directionRecord.Equals("Down")) {
            Move(Vector3.down);
        } else if (directionRecord.Equals("Left")) {
            Move(Vector3.left);
        } else if (directionRecord.Equals("Right")) {
            Move(Vector3.right);
        }
    }

    // Update is called once per frame
    void Update() {
        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (GameManager.GetInstance().isPause) {
            return;
        }

        // The frame timer also runs during the cooldown and while idle, so the first walk frame
        // can switch at once.
        timer += Time.deltaTime;

        //行动cd
        if (activeCD > 0f) {
            activeCD -= Time.deltaTime;
            return;
        }

        // On the target: show the standing frame, then plan the next step; sliding resumes on the
        // following frame.
        if (transform.position == targetPosition) {

            switch (directionRecord) {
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
            GetMoveDire();
            return;
        }

        // moveSpeed is in units per second; at 5, a one-unit step takes 0.2 seconds, about two
        // frame switches.
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
        // 检查是否到达了下一个切换时间
        if (timer >= spriteSwitchTime) {
            timer = 0f;
            currentSpriteIndex = (currentSpriteIndex + 1) % 4; //索引循环
            UpdateSprite(); //更新角色面板
        }
    }
}
