using UnityEngine;
using UnityEngine.Tilemaps;
#if UNITY_EDITOR
using UnityEditor;
#endif
public class CharacterConfig : MonoBehaviour
{
    public string customNameId;
    public string nameCn;
    [Header("行走图数组应该按照顺序存放：停，走，停，走")]
    public Sprite[] spriteArrUp;
    public Sprite[] spriteArrDown;
    public Sprite[] spriteArrLeft;
    public Sprite[] spriteArrRight;
}
