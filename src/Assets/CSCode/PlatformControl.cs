/*
 * Answers whether a move in a given direction is allowed by checking the flag for the opposite
 * side: moving down checks openUp, left checks openRight, right checks openLeft, and up checks
 * openDown.
 */
using UnityEngine;

public class PlatformControl : MonoBehaviour
{
    public bool openUp; //注意此判定是反向的（即不能向上移动时应为该值为True）
    public bool openLeft;
    public bool openRight;
    public bool openDown;

    internal bool CanMove(Vector2 direction)
    {
        if (direction == Vector2.down)
        {
            if (openUp)
            {
                return true;
            }
        }
        if (direction == Vector2.left)
        {
            if (openRight)
            {
                return true;
            }
        }
        if (direction == Vector2.right)
        {
            if (openLeft)
            {
                return true;
            }
        }
        if (direction == Vector2.up)
        {
            if (openDown)
            {
                return true;
            }
        }
        // Any other direction, including diagonals or zero, returns false.
        return false;

    }
}
