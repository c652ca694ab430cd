/*
 * Picks the arrow sprite from the invoker's matchup against the target: strong, then weak, else
 * normal. Strength is checked first, so it wins if both hold.
 */
using Pixelplacement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIArrow : MonoBehaviour
{
    public Image arrowGraphics;

    public void SetColor(CharacterType invoker, CharacterType target)
    {
        if (invoker.IsStrongAgainst(target.id))
        {
            this.arrowGraphics.sprite = Database.Sprites.AttackStrong;
        }
        else if (invoker.IsWeakAgainst(target.id))
        {
            this.arrowGraphics.sprite = Database.Sprites.AttackWeak;
        }
        else
        {
            this.arrowGraphics.sprite = Database.Sprites.AttackNormal;
        }
    }
}
