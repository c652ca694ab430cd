/*
 * Popup that shows a localized title and description given as keys, and whose button closes it and
 * forces the loading screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ViewSessionExpired : PopupView
{
    public TMP_Text title;
    public TMP_Text description;

    public ControllerSessionExpired Controller
    {
        get
        {
            return controller as ControllerSessionExpired;
        }
    }

    /// <summary>
    /// Both arguments are localization keys, not display text.
    /// </summary>
    public void Initialize(string titleKey, string descrKey)
    {
        title.SetText(GameManager.Localization.GetLocalizedValue(titleKey));
        description.SetText(GameManager.Localization.GetLocalizedValue(descrKey));
    }

    public override void OnOpen()
    {
        base.OnOpen();
    }

    public void OnClickButton()
    {
        Back();
        GameManager.Instance.ForceLoadingScreen();
    }
}
