/*
 * Popup whose two handlers open external URLs taken from the current connection profile through
 * Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewGameDisabled : PopupView
{
    public void OpenTwitter()
    {
        Application.OpenURL(GameManager.Instance.connectionProfile.twitterUrl);
    }

    public void OpenDiscord()
    {
        Application.OpenURL(GameManager.Instance.connectionProfile.discoordUrl);
    }
}
