/*
 * Drives one conveyor tile: it cycles the tile's sprite frames at a rate and direction set by the
 * shared ConveyerControl, and takes over walking while the player stands on it. Update and
 * ChangeIndex advance the frame. OnTriggerStay2D turns off free control, then either moves the
 * player one tile for an arrow press or carries them the way GetMoveDire derives from curValue and
 * dire. OnTriggerExit2D gives control back and clears isFrozenStep, and CanMove reports which
 * sides of the tile are open.
 */
using UnityEngine;

//传送带动画
public class ConveyerAnim : MonoBehaviour
{
    public int dire = 1; // 方向 1 右 -1 左 
    public bool openUp;
    public bool openLeft;
    public bool openRight;
    public bool openDown;

    public ConveyerControl conveyerControl;
    public ConveyerSpriteSO spriteSO;
    public ConveyerType conveyerType2;
    SpriteRenderer spriteRenderer;

    float timer;
    int index;
    void Start()
    {
        spriteRenderer = this.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = spriteSO.spriteArr[0];
    }

    /// <summary>
    /// The argument is the way a mover travels, so the flag checked is the side it enters through:
    /// moving down enters from above and needs openUp, and moving left enters from the right and
    /// needs openRight. Any other vector, diagonals included, returns false.
    /// </summary>
    internal bool CanMove(Vector2 direction)
    {
		//通行方向
		if (direction == Vector2.down && openUp)
		{
			return true;
		}

		if (direction == Vector2.left && openRight)
		{
			return true;
		}

		if (direction == Vector2.right && openLeft)
		{
			return true;
		}

		if (direction == Vector2.up && openDown)
		{
			return true;
		}

		return false;
    }

    void Update()
    {
        if (conveyerControl == null)
        {
            return;
        }
        // A curValue of 0 means the belt is stopped, so the frame stays where it was.
        if (conveyerControl.curValue == 0)
        {
            return;
        }
        timer += Time.deltaTime;
        // Frames change at most once per ConstantSet.deltaTime (0.017 s); the timer resets to 0
        // instead of keeping the remainder, so a slow frame still advances only one sprite.
        if (timer < ConstantSet.deltaTime)
        {
            return;
        }
        timer = 0;
        ChangeIndex();
        spriteRenderer.sprite = spriteSO.spriteArr[index];

    }

    void ChangeIndex()
    {
        // The step is curValue times dire, so a tile with dire -1 plays its frames backwards at
        // the same speed. Wrapping jumps to the opposite end instead of taking a remainder: with 4
        // sprites, index 3 and a step of 2 give 5, which becomes 0.
        index += (conveyerControl.curValue * dire);
        if (index < 0)
        {
            index = spriteSO.spriteArr.Length - 1;
        }
        else if (index >= spriteSO.spriteArr.Length)
        {
            index = 0;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if ("Player".Equals(collision.gameObject.tag))
            {
                GameManager.GetInstance().isFrozenStep = false;
                // Leaving the belt undoes what OnTriggerStay2D sets every frame, so canOperate is
                // restored and isFrozenStep is cleared.
                GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().canOperate = true;
            }
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if ("Player".Equals(collision.gameObject.tag))
            {
                PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
                // 不能操作 只能一直传
                playerContorlNew.canOperate = false;
                string moveDire = GetMoveDire();
                // The collider only has to be on the Player layer and tagged Player; the object
                // actually driven is GameManager's player. While isMovingFlag is set no new move
                // is issued, though canOperate has already been turned off.
                if (playerContorlNew.isMovingFlag)
                {
                    return;
                }

                // Arrows are checked in the order up, down, left, right, and only the first one
                // held is used. Each clears isFrozenStep and passes both the belt's direction and
                // the pressed one to SetMoveSpeed before a one-tile Move.
                if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsPressing())
                {
                    GameManager.GetInstance().isFrozenStep = false;
                    // 加速
                    playerContorlNew.SetMoveSpeed(moveDire, "Up");

                    playerContorlNew.directionRecord = "Up";
                    playerContorlNew.Move(Vector3.up, false, false);
                }
                else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsPressing())
                {


                    // 根据Down方向获取一个位置，判断这个位置是不是传送带
                    Vector3 toVec = Vector3.down + MathUtil.FormatPos(transform.position);
                    // toVec is one tile below this tile's rounded position; the tuple reports
                    // whether a conveyor lies there and whether it is a corner.
                    var (isConveyer, isCorner) = TransformUtil.IsDownConveyer(toVec);
                    if (isConveyer)
                    {
                        if (conveyerType2 == ConveyerType.LeftRight && TransformUtil.CanMove(toVec, Vector2.down))
                        {
                            // On a horizontal belt whose lower tile can be entered moving down and
                            // is a corner, the player goes straight two tiles down with MoveToPos,
                            // passing over the corner tile. Every other down press is the same
                            // one-tile Move.
                            if (isCorner)
                            {
                                // 在横向传送带 并且可以向下，向下是转弯

                                playerContorlNew.directionRecord = "Down";
                                // 要转弯到 下下
                                Vector3 toPos = Vector3.down + Vector3.down + MathUtil.FormatPos(transform.position);
                                playerContorlNew.MoveToPos(toPos);


                            }
                            else
                            {
                                // 不能冻结步数
                                GameManager.GetInstance().isFrozenStep = false;
                                playerContorlNew.SetMoveSpeed(moveDire, "Down");
                                playerContorlNew.directionRecord = "Down";
                                playerContorlNew.Move(Vector3.down, false, false);
                            }
                        }
                        else
                        {
                            // 不能冻结步数
                            GameManager.GetInstance().isFrozenStep = false;
                            playerContorlNew.SetMoveSpeed(moveDire, "Down");
                            playerContorlNew.directionRecord = "Down";
                            playerContorlNew.Move(Vector3.down, false, false);
                        }
                    }
                    else
                    {
                        // 不能冻结步数
                        GameManager.GetInstance().isFrozenStep = false;
                        playerContorlNew.SetMoveSpeed(moveDire, "Down");
                        playerContorlNew.directionRecord = "Down";
                        playerContorlNew.Move(Vector3.down, false, false);
                    }


                }
                else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsPressing())
                {
                    GameManager.GetInstance().isFrozenStep = false;
                    playerContorlNew.SetMoveSpeed(moveDire, "Left");
                    playerContorlNew.directionRecord = "Left";
                    playerContorlNew.Move(Vector3.left, false, false);
                }
                else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsPressing())
                {
                    GameManager.GetInstance().isFrozenStep = false;
                    playerContorlNew.SetMoveSpeed(moveDire, "Right");
                    playerContorlNew.directionRecord = "Right";
                    playerContorlNew.Move(Vector3.right, false, false);
                }
                else
                {
                    // With no key held, the player is carried only while the belt runs.
                    // GetMoveDire is null when curValue is 0, so the player stays put without
                    // control until an arrow is pressed or they leave.
                    if (!string.IsNullOrEmpty(moveDire))
                    {
                        // Carried movement sets isFrozenStep, runs at moveSpeedOrigin, and updates
                        // the team's follow speed to that same value.
                        GameManager.GetInstance().isFrozenStep = true;
                        playerContorlNew.moveSpeed = playerContorlNew.moveSpeedOrigin;
                        GameManager.GetInstance().UpdateTeamFollowMoveSpeed(playerContorlNew.moveSpeed);
                        playerContorlNew.MoveWithConveyer(moveDire);
                    }
                }
            }
        }
    }

    string GetMoveDire()
    {
        // The result combines the sign of curValue with dire and the belt's axis. For example, a
        // LeftRight tile with dire -1 gives "Left" for curValue 2 and "Right" for curValue -1. It
        // is null when curValue is 0 or conveyerType2 is neither LeftRight nor UpDown.
        string moveDire = null;
        if (conveyerControl.curValue > 0)
        {
            if (conveyerType2 == ConveyerType.LeftRight)
            {
                if (dire > 0)
                {
                    moveDire = "Right";
                }
                else
                {
                    moveDire = "Left";
                }
            }
            else if (conveyerType2 == ConveyerType.UpDown)
            {
                if (dire > 0)
                {
                    moveDire = "Up";
                }
                else
                {
                    moveDire = "Down";
                }
            }
        }
        else if (conveyerControl.curValue < 0)
        {
            if (conveyerType2 == ConveyerType.LeftRight)
            {
                if (dire > 0)
                {
                    moveDire = "Left";
                }
                else
                {
                    moveDire = "Right";
                }
            }
            else if (conveyerType2 == ConveyerType.UpDown)
            {
                if (dire > 0)
                {
                    moveDire = "Down";
                }
                else
                {
                    moveDire = "Up";
                }
            }
        }
        return moveDire;
    }
}
