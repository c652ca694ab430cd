/*
 * Fills one row of the chat player list for a user id: it sets the name and loads the cached
 * avatar, or, when that user has none, hides the image and asks the server for the profile. The
 * view button opens that user's profile popup.
 */
using TMPro;
using UnityEngine;
using static ZeeverseContracts;

public class ChatPlayerItemReferences : MonoBehaviour
{
    public AvatarAsyncLoader avatar;
    public TMP_Text username;
    public UIButton viewButton;
    private string _lastId;

    public void Initialize(string userId)
    {
        UserMetadata user = SessionData.GetUserMetadataInformationById(userId);
        username.SetText(user.username, true);
        _lastId = user.id;

        if (string.IsNullOrEmpty(user.avatar))
        {
            avatar.gameObject.SetActive(false);
            GameManager.Connection.GetProfile(user.id, OnGetProfile);
            return;
        }

        avatar.gameObject.SetActive(true);
        avatar.Load(user.avatar, AvatarAsyncLoader.AvatarSize.Small);
    }

    private void OnGetProfile(ZeeverseAPIResponse api)
    {
        // The reply can arrive after the row is destroyed, and Unity's null check on this stops it
        // from touching a dead object.
        if (this == null || gameObject == null)
            return;

        if (api.Success)
        {
            ProfileContract profile = JsonUtility.FromJson<ProfileContract>(api.text);
            // A recycled row may now show another user, so a late reply for an old id is dropped.
            if (profile.item.id != _lastId)
                return;

            avatar.gameObject.SetActive(true);
            avatar.Load(profile.item.avatar, AvatarAsyncLoader.AvatarSize.Big);
        }
    }

    public void OnView()
    {
        GameManager.PopupOpen<ControllerUserProfile>(null, false).Initialize(_lastId, UICharacter.OpenType.ViewWithOptions);
    }
}
