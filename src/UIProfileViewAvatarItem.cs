using UnityEngine;

/// <summary>
/// One profile picture choice (a plain avatar or a mask) in the profile view; a click makes it
/// the player's avatar.
/// </summary>
public class UIProfileViewAvatarItem : MonoBehaviour
{
    public AvatarAsyncLoader avatarLoader;
    public GameObject selection;
    public UIButton button;

    private ViewProfile _owner;
    private ViewProfile.AvatarItem _item;

    /// <summary>
    /// The picture's link, which identifies the entry (see ViewProfile.AvatarItem.AvatarLink).
    /// </summary>
    public string AvatarLink => _item != null ? _item.AvatarLink : null;

    public void Initialize(ViewProfile owner, ViewProfile.AvatarItem item)
    {
        _owner = owner;
        _item = item;
        gameObject.name = "Avatar/" + item.id;

        ToggleSelection(false);
        avatarLoader.Load(AvatarLink, AvatarAsyncLoader.AvatarSize.Small);

        button.onClick.RemoveListener(OnClick);
        button.onClick.AddListener(OnClick);
    }

    public void ToggleSelection(bool isSelected)
    {
        selection.SetActive(isSelected);
    }

    public void OnClick()
    {
        _owner.OnItemSelected(_item);
    }
}
