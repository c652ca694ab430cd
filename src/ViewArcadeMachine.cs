/*
 * Popup that, when opened, fills its three text fields with application links built from the
 * connection profile's arcade Discord, Twitter and website URLs.
 */
using LucidSight.Runtime.ColyseusSDK;
using LucidSight.Runtime.ColyseusSDK.ChatRoomSpace;
using SimpleWebBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
public class ViewArcadeMachine : PopupView
{
    [field: SerializeField] public TMP_Text Discord { get; private set; }
    [field: SerializeField] public TMP_Text Twitter { get; private set; }
    [field: SerializeField] public TMP_Text Website { get; private set; }

    public override void OnOpen()
    {
        base.OnOpen();
        // Each link call passes empty strings and true. A null result is replaced by an empty
        // string, so the field is cleared rather than keeping earlier text.
        Discord.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.arcadeDiscordUrl, "", "", true) ?? "");
        Twitter.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.arcadeTwitterUrl, "", "", true) ?? "");
        Website.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.arcadeWebsiteUrl, "", "", true) ?? "");
    }
}
