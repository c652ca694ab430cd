/*
 * Consent popup that shows localized privacy text and links from the connection profile, and runs
 * a caller-supplied callback when the player accepts.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class ViewPrivacyPolicy : PopupView
{
    public TMP_Text description;
    public TMP_Text privacy;
    public TMP_Text terms;

    private Action callback;

    public override void OnOpen()
    {
        base.OnOpen();
        description.Translate("privacy_popup_text");
        privacy.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.privacyPolicy, "privacy_policy_link_title", "46C5E8"));
        terms.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.termsAndServices, "terms_link_title", "46C5E8"));
    }

    public void Initialize(Action accepted)
    {
        callback = accepted;
    }

    public void OnAccepted()
    {
        callback?.Invoke();
        Back();
        // Cleared after use so that a later accept without a new Initialize invokes nothing.
        callback = null;
    }
}
