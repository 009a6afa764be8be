/*
 * Builds a skill description by formatting text with the numbers that the sibling I_Number returns
 * for skillLevel. Each number is formatted and coloured, {0} takes the first, and "<br>" becomes a
 * newline only after formatting.
 */
using UnityEngine;

// 通用，配合 I_Number,用来实现技能说明
public class Des_General : MonoBehaviour, I_Description
{
    [TextArea(3, 4)]
    public string text;

    public string GetDescription(int skillLevel)
    {
        int[] numberArr = gameObject.GetComponent<I_Number>().GetNumber(skillLevel);
        string[] numberStrArr = new string[numberArr.Length];
        for (int i = 0; i < numberArr.Length; i++)
        {
            numberStrArr[i] = StringUtil.GetColorTextGreenNamePage(StringUtil.FormatInt(numberArr[i]));
        }
        return string.Format(text, numberStrArr).Replace("<br>", "\n");
    }
}
