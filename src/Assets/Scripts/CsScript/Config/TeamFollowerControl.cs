/*
 * Drives one party follower on the grid: it walks a queue of waypoints filled by MoveToPos, plays
 * four-direction walk frames, and turns to face the leader object when movement is switched off.
 * Init must run first to take the child SpriteRenderer, pick the sprites and set targetPosition
 * and trailEnd to the current position. FixedUpdate moves it along the trail at moveSpeed unless
 * the GameManager is missing or paused. MoveToPos checks each new link with TransformUtil.CanMove
 * and moves the follower straight to the new point when the link cannot be walked. Sprites come
 * from the tank's chassis config when tankId is set, otherwise from the actor's skin.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TeamFollowerControl : MonoBehaviour
{

    internal Sprite[] spriteArrUp;
    internal Sprite[] spriteArrDown;
    internal Sprite[] spriteArrLeft;
    internal Sprite[] spriteArrRight;

    /// <summary>
    /// Step size used by Move for each direction component.
    /// </summary>
    int gridSize = 1;//网格大小
    /// <summary>
    /// World units per second along the trail; AdvanceTrail multiplies it by the frame time.
    /// </summary>
    internal float moveSpeed = 5f; // 移动速度
    //是否可以移动（枪战时队友不应该移动
    private bool moveable = false;
    /// <summary>
    /// Waypoint currently being walked to; equal to the position while idle.
    /// </summary>
    internal Vector3 targetPosition;//目标位置
    /// <summary>
    /// Expected to be Up, Down, Left or Right; any other value makes UpdateSprite use the Down
    /// frames and UpdateFaceSprite leave the sprite as it is.
    /// </summary>
    internal string directionRecord = "Down"; // 初始朝向“向下”，用来更换图片的  

    private SpriteRenderer spriteRender;

    //图片切换速度
    private float spriteSwitchTime = 0.1f;

    //切换图片索引
    private int currentSpriteIndex = 0;//当前sprite是第几个图片

    /// <summary>
    /// Object this follower turns toward when movement is switched off; null skips the turn.
    /// </summary>
    private GameObject faceTeamer;

    // 轨迹终点位置
    private Vector3 trailEnd;
    /// <summary>
    /// True while a trail is being walked; it keeps the follower moving even with moveable false,
    /// until the queue is empty.
    /// </summary>
    private bool followingTrail;

    //角色的id和tankid只要有一个有数值就可以
    internal string actorId;
    internal string tankId;
    /// <summary>
    /// Waypoints still to reach, in order: MoveToPos adds them and AdvanceTrail takes them off.
    /// </summary>
    private readonly Queue<Vector3> trail = new Queue<Vector3>();
    /// <summary>
    /// Objects overlapping this follower's trigger: each enter adds an entry and each exit removes
    /// one.
    /// </summary>
    internal List<GameObject> stayTriggerObj = new List<GameObject>();
    public void Init(GameObject faceTeamer, string actorId, string tankId)
    {
        // The renderer is on the first child, not on this object.
        this.spriteRender = this.transform.GetChild(0).GetComponent<SpriteRenderer>(); 
        this.faceTeamer = faceTeamer;

        this.actorId = actorId;
        this.tankId = tankId;
        UpdateWalkImage();

        this.targetPosition = this.transform.position;//初始化时让角色位置和目标位置相等  与 FormatPos()方法有关
        this.trailEnd = this.targetPosition;
        // Drops any waypoints left from earlier use, so the follower starts idle.
        this.trail.Clear();
        this.followingTrail = false;
    }

    internal void SwitchMoveable(bool v)
    {
        this.moveable = v;//跟随的队员是否是可以移动的 （玩家一般情况下是可以移动的队员一般情况是面向队长的 ，当走动的时候才会是正常移动
        // When movement is switched off, the follower turns to face faceTeamer at once, keeping
        // the current frame index.
        if (!v)
        {
            this.HandleFaceTeamer();
            this.UpdateFaceSprite();
        }
    }

    //更新角色图片  跟随队员的所有方法都是 在fixedUpdate方法中的

    private void UpdateFaceSprite()
    {
        // currentSpriteIndex must be valid for every direction array; AdvanceTrail keeps it
        // between 0 and 3.
        switch (directionRecord)
        {
            case "Up":
                this.spriteRender.sprite = spriteArrUp[this.currentSpriteIndex];
                break;
            case "Left":
                this.spriteRender.sprite = spriteArrLeft[this.currentSpriteIndex];
                break;
            case "Down":
                this.spriteRender.sprite = spriteArrDown[this.currentSpriteIndex];
                break;
            case "Right":
                this.spriteRender.sprite = spriteArrRight[this.currentSpriteIndex];
                break;
        }
    }

    void FixedUpdate()
    {
        // With no GameManager or while paused the follower stays still, and its queued trail
        // waits.
        GameManager gameManager = GameManager.GetInstance();
        if (gameManager == null)
        {
            return;
        }
        if (gameManager.isPause)
        {
            return;
        }
        this.AdvanceTrail(Time.deltaTime);
    }

    private void AdvanceTrail(float deltaTime)
    {
        // Nothing happens unless movement is enabled or a trail is still being followed.
        if (!this.moveable && !this.followingTrail)
        {
            return;
        }

        // Distance allowed this step: moveSpeed 5 and a 0.02 s step give 0.1 units, which can
        // carry past one waypoint onto the next in the same step.
        float remainingDistance = Mathf.Max(0f, this.moveSpeed * deltaTime);
        bool hasMoved = false;
        while (remainingDistance > 0f)
        {
            // At the current waypoint, take the next one from the queue; with the queue empty,
            // trail following ends.
            if (this.transform.position == this.targetPosition)
            {
                if (this.trail.Count == 0)
                {
                    this.followingTrail = false;
                    break;
                }
                this.targetPosition = this.trail.Dequeue();
            }

            Vector3 offset = this.targetPosition - this.transform.position;
            // Only exact axis directions change facing, so a diagonal offset keeps the previous
            // direction.
            this.SetFaceDirection(offset.normalized);
            float distanceToTarget = offset.magnitude;
            // MoveTowards stops at the waypoint; the remaining budget is what is left after its
            // full distance, e.g. 0.1 minus 0.04 leaves 0.06 for the next waypoint, and 0 if it
            // was not reached.
            this.transform.position = Vector3.MoveTowards(this.transform.position, this.targetPosition, remainingDistance);
            remainingDistance = Mathf.Max(0f, remainingDistance - distanceToTarget);
            // Walk frames only advance in steps where some distance was actually covered.
            hasMoved |= distanceToTarget > 0f;
        }

        if (hasMoved)
        {
            this.timer += deltaTime;
            if (this.timer >= this.spriteSwitchTime)
            {
                this.timer = 0;
                // Cycles four frames, so each direction array needs at least four sprites.
                this.currentSpriteIndex = (this.currentSpriteIndex + 1) % 4;
                this.UpdateSprite();
            }
        }
        // The facing sprite is refreshed every active step, even when the frame did not change.
        this.UpdateFaceSprite();
    }

    /// <summary>
    /// Time spent moving since the last frame change; reset when a frame advances.
    /// </summary>
    private float timer = 0;
    private void HandleFaceTeamer()
    {
        if (faceTeamer == null)
        {
            return;
        }
        //计算玩家位置到跟随者的矢量，以及角色到跟随者的矢量
        //按位置不同，角色角色朝向队长（玩家或跟随者，哪个队伍没有成员就朝向哪边
        Vector3 faceDir = MathUtil.FormatPos(faceTeamer.transform.position) - MathUtil.FormatPos(this.transform.position);
        faceDir.Normalize();

        this.SetFaceDirection(faceDir);
    }

    //设置朝向方向
    private void SetFaceDirection(Vector3 dire)
    {
        //只有正好是四个轴向之一时才更新朝向
        if (dire == Vector3.up)
        {
            directionRecord = "Up";
        }
        else if (dire == Vector3.down)
        {
            directionRecord = "Down";
        }
        else if (dire == Vector3.left)
        {
            directionRecord = "Left";
        }
        else if (dire == Vector3.right)
        {
            directionRecord = "Right";
        }
    }

    //更新图片
    public void UpdateSprite()
    {
        // While isFrozenStep is set, the first frame is always shown.
        if (GameManager.GetInstance().isFrozenStep)
        {
            this.currentSpriteIndex = 0;
        }

        switch (directionRecord)
        {
            case "Up":
                this.spriteRender.sprite = spriteArrUp[this.currentSpriteIndex];
                break;
            case "Left":
                this.spriteRender.sprite = spriteArrLeft[this.currentSpriteIndex];
                break;
            case "Down":
                this.spriteRender.sprite = spriteArrDown[this.currentSpriteIndex];
                break;
            case "Right":
                this.spriteRender.sprite = spriteArrRight[this.currentSpriteIndex];
                break;
            default:
                this.spriteRender.sprite = spriteArrDown[this.currentSpriteIndex];
                break;
        }
    }

    //按方向设置下一格的目标位置
    public void Move(Vector3 direction)
    {
        // Target is one grid step away in x and y, with z kept; the trail queue is not touched.
        Vector3 tmp = new Vector3(this.transform.position.x + direction.x * gridSize, this.transform.position.y + direction.y * gridSize, this.transform.position.z);
        targetPosition = tmp;
    }

    /// <summary>
    /// Links newPos after trailEnd and returns the previous trailEnd; when the follower is moved
    /// straight to newPos, newPos itself is returned. z is forced to the follower's own z.
    /// </summary>
    internal Vector3 MoveToPos(Vector3 newPos)
    {
        Vector3 lastTrailEnd = this.trailEnd;
        newPos.z = this.transform.position.z;
        // Within 0.01 units of the trail end (squared 0.0001), there is nothing to add.
        if ((newPos - lastTrailEnd).sqrMagnitude < 0.0001f)
        {
            return lastTrailEnd;
        }

        Vector3 direction = newPos - lastTrailEnd;
        // If CanMove with the ids 3 and 5 fails at newPos in the direction of travel, the link is
        // refused and nothing changes.
        if (!TransformUtil.CanMove(newPos, direction.normalized, new int[] { 3, 5 }))
        {
            return lastTrailEnd;
        }

        // Current occupants may just be leaving the slot we are about to link.
        if (!TransformUtil.CanMove(lastTrailEnd, Vector2.zero,
            new int[] { 3, 5, 23 }))
        {
            // The follower moves straight to newPos and drops its queue instead of linking to the
            // point where the check with 3, 5 and 23 failed.
            transform.position = targetPosition = trailEnd = newPos;
            this.trail.Clear();
            followingTrail = false;
            return newPos;
        }

        // A diagonal link, or one with a blocked tile along it, also moves the follower straight
        // to newPos.
        if (!CanFollowSegment(lastTrailEnd, newPos))
        {
            this.ResetTrailPosition(newPos);
            return newPos;
        }

        trailEnd = newPos;
        this.followingTrail = true;
        if (this.trail.Count == 0)
        {
            // Idle with an empty queue: newPos becomes the direct target instead of a queued
            // point, so AdvanceTrail starts on it in the next step.
            Vector3 offsetFromTarget = transform.position - this.targetPosition;
            if (offsetFromTarget.sqrMagnitude < 0.0001f)
            {
                this.targetPosition = newPos;
                return lastTrailEnd;
            }
        }
        // Otherwise the point waits behind those already queued.
        this.trail.Enqueue(newPos);
        return lastTrailEnd;
    }

    // Trail links must be axis-aligned, and every tile along the link
    // must be passable.
    private static bool CanFollowSegment(Vector3 start, Vector3 end)
    {
        Vector3 offset = end - start;
        // An offset of more than 0.0001 on both axes is a diagonal, which is rejected.
        if (Mathf.Abs(offset.x) > 0.0001f && Mathf.Abs(offset.y) > 0.0001f)
        {
            return false;
        }

        // One sample per started unit of length: a 2.5-unit link checks points at 1/3, 2/3 and the
        // end; a zero-length link checks only the end.
        int samples = Mathf.Max(1, Mathf.CeilToInt(offset.magnitude));
        for (int sample = 1; sample <= samples; sample++)
        {
            Vector3 point = Vector3.Lerp(start, end, sample / (float)samples);
            if (!TransformUtil.CanMove(point, offset.normalized, new int[] { 3, 5 }))
            {
                return false;
            }
        }

        return true;
    }

    internal void ResetTrailPosition(Vector3 pos)
    {
        // Puts the follower at pos and clears the trail, so the next MoveToPos links from pos.
        transform.position = targetPosition = trailEnd = pos;
        this.trail.Clear();
        this.followingTrail = false;
    }

    internal void OnPlayerMoveEnd()
    {
        // Back to the first frame; the sprite changes at the next UpdateSprite or UpdateFaceSprite
        // call.
        currentSpriteIndex = 0;
    }

    /// <summary>
    /// 更新队友行走图，根据角色的职业不同，行走图也不同
    /// </summary>
    internal void UpdateWalkImage()
    {
        // tankId takes priority over actorId; a missing tank stat or chassis config leaves the
        // current sprites and skips the redraw.
        if (!String.IsNullOrEmpty(tankId))
        {
            TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(tankId);
            if (tankStat == null)
            {
                return;
            }
            TankConfig tankConfig = DataUtil.GetTankConfigSafe(tankStat.dipanId);
            if (tankConfig == null)
            {
                return;
            }
            this.spriteArrUp = tankConfig.spriteArrUp;
            this.spriteArrDown = tankConfig.spriteArrDown;
            this.spriteArrLeft = tankConfig.spriteArrLeft;
            this.spriteArrRight = tankConfig.spriteArrRight;
        }
        else
        {
            ActorStat actorStat = SaveManager.GetSavePlayer().GetActorStatById(actorId);
            if (actorStat == null)
            {
                return;
            }
            ActorAppearance look = ActorSkinResolver.Of(actorId);
            // At 0 hp or below, every frame of every direction is the single DeadWalk sprite, so
            // the frame cycle shows no motion.
            if (actorStat.hp > 0)
            {
                this.spriteArrUp = look.Up;
                this.spriteArrDown = look.Down;
                this.spriteArrLeft = look.Left;
                this.spriteArrRight = look.Right;
            }
            else
            {
                //死亡状态
                Sprite deadSprite = look.DeadWalk;
                this.spriteArrUp = new Sprite[] { deadSprite, deadSprite, deadSprite, deadSprite };
                this.spriteArrDown = new Sprite[] { deadSprite, deadSprite, deadSprite, deadSprite };
                this.spriteArrLeft = new Sprite[] { deadSprite, deadSprite, deadSprite, deadSprite };
                this.spriteArrRight = new Sprite[] { deadSprite, deadSprite, deadSprite, deadSprite };

            }

        }
        // Redraws at once with the new arrays, using the current index and direction.
        this.UpdateSprite();
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision == null)
        {
            return;
        }
        // Entering the same object twice adds two entries.
        this.stayTriggerObj.Add(collision.gameObject);
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        this.stayTriggerObj.Remove(collision.gameObject);
    }

    //返回gameObject
    internal List<GameObject> GetStayTriggerObj()
    {
        // Returns a new list holding only the entries active in the hierarchy; the stored list is
        // unchanged, so an inactive object stays recorded until its exit.
        List<GameObject> stayGameObjs = new List<GameObject>();
        foreach (GameObject gameObj in stayTriggerObj)
        {
            if (gameObj.activeInHierarchy)
            {
                stayGameObjs.Add(gameObj);
            }
        }
        return stayGameObjs;
    }
    internal void UpdateTankIdActorId(string tankId, string actorId)
    {
        this.actorId = actorId;
        this.tankId = tankId;
        // Changing the ids reloads the walk sprites at once.
        this.UpdateWalkImage();
    }

    //用当前最大的index ，统计从头开始到尾部到id ，进行循环判断ai集合之间 的顺序 以法师为例 ，法师为3 计算3和4 4和5 5和角色 把每个人向后的方向
    //计算出来 存入集合
    //返回行动序列

    internal List<MovementType> CalcTeamGatherMovements(int teamIndex)
    {
        // teamFollower must have entries 0 through teamIndex. teamIndex 2 gives three moves:
        // follower 2 toward 1, 1 toward 0, then 0 toward the player; teamIndex 0 gives only the
        // last one.
        List<MovementType> movementTypes = new List<MovementType>();
        for (int i = teamIndex - 1; i >= 0; i--)
        {
            GameObject aiA = GameManager.GetInstance().teamFollower[i];
            GameObject aiB = GameManager.GetInstance().teamFollower[i + 1];
            Vector2 direction = MathUtil.FormatPos2(aiA.transform.position) - MathUtil.FormatPos2(aiB.transform.position);
            direction.Normalize();
            // StoryHelper turns each normalized vector between FormatPos2 positions into a
            // MovementType.
            MovementType movementType = StoryHelper.GetMovementType(direction);
            movementTypes.Add(movementType);
        }
        //最后除了计算第一个ai和玩家之间的移动方向
        Vector2 lastDirection = MathUtil.FormatPos2(GameManager.GetInstance().player.transform.position) - MathUtil.FormatPos2(GameManager.GetInstance().teamFollower[0].transform.position);
        lastDirection.Normalize();
        MovementType lastMovementType = StoryHelper.GetMovementType(lastDirection);
        movementTypes.Add(lastMovementType);

        return movementTypes;
    }

    internal void HandleTeamGather(List<MovementType> movementTypes, UnityAction onfinish)
    {
        // Plays the whole list on this follower through StoryHelper and calls onfinish when it
        // finishes.
        StoryHelper.HandleMovement(this.gameObject, () =>
        {
            onfinish();
        }, movementTypes);
    }
}
