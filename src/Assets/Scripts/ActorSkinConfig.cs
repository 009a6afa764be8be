/*
 * Inspector data for one actor skin, linked to its actor by actorId. In ActorSkinResolver, null
 * sprites and empty arrays fall back to the actor's own assets.
 */
using UnityEngine;

/// 角色皮肤配置
public class ActorSkinConfig : MonoBehaviour
{
    public string id;
    public string actorId;
    public string skinName;

    [Header("下面留空 = 沿用原皮（可只填其中一两项，做局部皮肤）")]
    public string previewAddr;          // 大图预览
    public Sprite headSprite;
    public Sprite eyeSprite;
    public Sprite[] spriteArrUp;
    public Sprite[] spriteArrDown;
    public Sprite[] spriteArrLeft;
    public Sprite[] spriteArrRight;
    public Sprite[] battleArr;
    public Sprite deadSpriteWalk;
    public Sprite deadSpriteBattle;
}
