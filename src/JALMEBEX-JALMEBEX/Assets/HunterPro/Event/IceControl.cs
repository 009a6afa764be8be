/*
 * While the player object stands on this trigger and is neither mid-step nor flagged at an ice
 * end, input is disabled, the frozen-step flag is set and the player is pushed one step in the
 * last recorded direction, so the player slides until a step ends the slide. An unrecognised
 * direction string falls back to down.
 */
using UnityEngine;

public class IceControl : MonoBehaviour
{
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.layer == LayerMask.NameToLayer(LayerName.PLAYER)
            && "Player".Equals(collision.gameObject.tag))
        {
            PlayerContorlNew playerContorlNew = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
            // Checking again on every physics step while a move is still running would stack
            // moves, so those steps are skipped.
            if (playerContorlNew.isMovingFlag)
            {
                return;
            }
            if (playerContorlNew.iceEndFlag)
            {
                return;
            }
            playerContorlNew.canOperate = false;
            GameManager.GetInstance().isFrozenStep = true;
            string direction = playerContorlNew.directionRecord;
            Vector3 v3 = Vector2.down;
            if ("Up".Equals(direction))
            {
                v3 = Vector2.up;
            }
            else if ("Down".Equals(direction))
            {
                v3 = Vector2.down;
            }
            else if ("Left".Equals(direction))
            {
                v3 = Vector2.left;
            }
            else if ("Right".Equals(direction))
            {
                v3 = Vector2.right;
            }
            playerContorlNew.Move(v3, false);
        }
    }
}
