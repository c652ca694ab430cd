/*
 * Shows one creature and its experience gain on a combat result entry, starting invisible and
 * fading in over one second.
 */
using TMPro;
using UnityEngine;

public class UICombatResultCreatureItem : MonoBehaviour
{
    public UICharacter character;
    public TMP_Text experienceReceived;
    public CanvasGroup cGroup;
    
    public void Initialize(CreatureMetadata metadata, int amount)
    {
        cGroup.alpha = 0;
        
        character.Init(metadata);
        // An amount of 50 shows as "+50 " followed by the localized "exp_abbr" text.
        experienceReceived.SetText(string.Format("+{0} {1}", amount, GameManager.Localization.GetLocalizedValue("exp_abbr")), true);
        LeanTween.alphaCanvas(cGroup, 1, 1);
    }
}
