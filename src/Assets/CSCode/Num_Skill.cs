/*
 * Maps a skill level to one of five configured number arrays. Levels 0 and 1 both give number1,
 * and any level outside 0 to 5 also falls back to number1.
 */
using UnityEngine;

public class Num_Skill : MonoBehaviour, I_Number
{
    public int[] number1 = new int[1];
    public int[] number2 = new int[1];
    public int[] number3 = new int[1];
    public int[] number4 = new int[1];
    public int[] number5 = new int[1];

    public int[] GetNumber(int level)
    {
        switch (level)
        {
            case 0: return number1; 
            case 1:return number1; 
            case 2:return number2;
            case 3:return number3; 
            case 4:return number4; 
            case 5:return number5; 
            default: return number1 ; 
        }
    }
}
