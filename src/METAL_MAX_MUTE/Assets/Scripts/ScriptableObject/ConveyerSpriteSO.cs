/*
 * Asset holding a single sprite array, created from the SO menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ConveyerSpriteSO", menuName = "SO/ConveyerSpriteSO", order = 1)]
public class ConveyerSpriteSO : ScriptableObject {
    public Sprite[] spriteArr;
}
