/*
 * Asset holding an actor's movement sprite frames for each of the four facing directions.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ActorMoveSpriteSO", menuName = "SO/ActorMoveSpriteSO", order = 1)]
public class ActorMoveSpriteSO : ScriptableObject
{
    public Sprite[] spriteArrUp;
    public Sprite[] spriteArrDown;
    public Sprite[] spriteArrLeft;
    public Sprite[] spriteArrRight;
}
