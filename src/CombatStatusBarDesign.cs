/*
 * Holds inspector-assigned references for a combat status bar's slider, texts, XP fill image and
 * two GameObjects, with no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CombatStatusBarDesign : MonoBehaviour
{
    public Slider slider;
    public TMP_Text levelText;
    public GameObject gen2;
    public GameObject gen3;
    public Image XpFillbar;
	public TMP_Text amount;
    public TMP_Text debugText;
}
