/*
 * Inspector-set data for one actor: its identity, race and profession, starting level and team
 * order, plus its walk, battle and dead sprites. The head sprite is read from the object's own
 * SpriteRenderer rather than from a field.
 */
using UnityEngine;

/// ActorConfig
public class ActorConfig : MonoBehaviour
{
    public string id;
    public ActorRace race;
    public ActorProfession prof;
    public bool canOperate = true;
    public Sprite GetHeadSprite()
    {
        return this.gameObject.GetComponent<SpriteRenderer>().sprite;
    }
    public int initLevel = 1;
    public int teamSort = 1;
    public Sprite eyeSprite;
    public Sprite[] spriteArrUp;
    public Sprite[] spriteArrDown;
    public Sprite[] spriteArrLeft;
    public Sprite[] spriteArrRight;
    public Sprite[] battleArr;
    public Sprite deadSpriteWalk;
    public Sprite deadSpriteBattle;
    internal string GetPropName()
    {
        return StringUtil.GetPropName(prof);
    }

    /// <summary>
    /// Only the Dog and Xiong races count as non-people; every other race returns true.
    /// </summary>
    internal bool IsPeopleRace()
    {
        if (race == ActorRace.Dog || race == ActorRace.Xiong)
        {
            return false;
        }
        return true;
    }
}
