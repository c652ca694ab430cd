/*
 * Language picker button: Init stores an ISO code, shows its language name and marks the button
 * when the code equals the current language. SetSelectionIndicator checks again after the language
 * changes.
 */
using TMPro;
using UnityEngine;

public class UIChangeLanguageButton : UIButton
{
    public GameObject selectionIndicator;

    public string ISO { get; private set; }
        
    public void Init(string iso)
    {
        ISO = iso;
        Title.SetText(LocalizationManager.ISOToLanguage(iso));
        SetSelectionIndicator();
    }

    public void SetSelectionIndicator()
    {
        selectionIndicator.SetActive(ISO.Equals(LocalizationManager.Language));
    }
}
