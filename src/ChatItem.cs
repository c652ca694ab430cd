/*
 * Shows one chat line as time, sender, a colored colon and the message on a tinted background,
 * with an optional avatar, and toggles a translation on click. The avatar comes from the given
 * value or, if that is empty but a sender id exists, from a profile request. A profile answer is
 * ignored unless it is for the last requested sender. The first click fetches a translation while
 * a placeholder is shown; later clicks swap between the original and the stored translation
 * without fetching again. Init resets the translation state, so a reused item starts on the
 * original text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

#pragma warning disable 618, 649, CS0067

public class ChatItem : MonoBehaviour, IPointerClickHandler
{
	public AvatarAsyncLoader avatarLoader;
	public Image background;
	public ContentSizeFitter rootFitter;
	public TMP_Text content;

    private string _time;
    private string _sender;
    private string _message;
    private string _translatedMessage;

    private bool _isBusy;
    private bool _isShowingTranslation;

	/// <summary>
	/// Id of the sender whose profile was last requested; a profile answer for any other id is
	/// dropped.
	/// </summary>
	private string _requestedSender;

    public string Seperator
    {
        get
        {
            return GameTextUtility.GetStringInColor(":", ColorDatabase.seperatorColor);
        }
    }

    public void Init(string time, string sender, string message, Color color, bool showAvatar, string avatar, string senderId)
	{
        _time = time;
        _sender = sender;
        _message = message;

        // Reset handlers
        _isBusy = false;
        _isShowingTranslation = false;
        _translatedMessage = string.Empty;

        // Set color
		background.color = color;

        // Set text
		content.text = time + " " + sender + Seperator + " " + message;

        // Load avatar
		if(showAvatar)
		{
			if(!string.IsNullOrEmpty(avatar))
			{
				avatarLoader.gameObject.SetActive(true);
				avatarLoader.Load(avatar, AvatarAsyncLoader.AvatarSize.Small);
			}
			else
			{
				if(string.IsNullOrEmpty(senderId))
				{
					avatarLoader.gameObject.SetActive(false);
				}
				else
				{
					avatarLoader.gameObject.SetActive(false);

					// Get profile from the API instead
					_requestedSender = senderId;
					GameManager.Connection.GetProfile(senderId, OnGetProfile);
				}
			}
		}
		else
		{
			avatarLoader.gameObject.SetActive(false);
		}
	}

	private void OnGetProfile(ZeeverseContracts.ZeeverseAPIResponse api)
	{
		// Unity's overloaded == reports a destroyed component as null, so a reply arriving after
		// the item is gone is ignored.
		if(this == null || gameObject == null) return;

		if(api.Success)
		{
			ZeeverseContracts.ProfileContract profile = JsonUtility.FromJson<ZeeverseContracts.ProfileContract>(api.text);

			if(profile.item.id != _requestedSender) return;

			avatarLoader.gameObject.SetActive(true);
			avatarLoader.Load(profile.item.avatar, AvatarAsyncLoader.AvatarSize.Big);
		}
	}

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_isBusy)
        {
            return;
        }

        // An empty translation counts as not fetched, so a translation that comes back empty is
        // requested again on the next click.
        if (string.IsNullOrEmpty(_translatedMessage))
        {
            Translate();
        }
        else
        {
            SwitchTranslation();
        }
    }

    private async void Translate()
    {
        _isBusy = true;

        string message = _message;
        content.text = _time + " " + _sender + ": ...";
        string translatedMessage = await AWSTranslator.Translate(message, LocalizationManager.Language);
        // The item may have been reused for another message meanwhile; that one keeps its own state.
        if (message != _message) return;

        _translatedMessage = translatedMessage;
        _isBusy = false;

        SwitchTranslation();
    }

    private void SwitchTranslation()
    {
        // Init sets the flag to false, so the first switch after a fetch shows the translation.
        _isShowingTranslation = !_isShowingTranslation;

        if (_isShowingTranslation)
        {
            content.text = _time + " " + _sender + Seperator + " " + _translatedMessage;
        }
        else
        {
            content.text = _time + " " + _sender + Seperator + " " + _message;
        }
    }
}
