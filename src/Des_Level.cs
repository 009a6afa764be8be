/*
 * Works like Des_General but picks one text per level: skillLevel 1 uses text[0]. A level outside
 * 1 to text.Length throws IndexOutOfRangeException, and the object needs an I_Number component.
 */
using UnityEngine;

// 配合 Des_General 使用，一级技能使用，每个级别的描述可能略有不同
// 例如： 盾牌
public class Des_Level : MonoBehaviour, I_Description
{
    [TextArea(3, 4)]
    public string[] text;

    public string GetDescription(int skillLevel)
    {
        int[] numberArr = gameObject.GetComponent<I_Number>().GetNumber(skillLevel);
        string[] numberStrArr = new string[numberArr.Length];
        for (int i = 0; i < numberArr.Length; i++)
        {
            numberStrArr[i] = StringUtil.GetColorTextGreenNamePage(StringUtil.FormatInt(numberArr[i]));
        }
        return string.Format(text[skillLevel - 1], numberStrArr).Replace("<br>", "\n");
    }
}
