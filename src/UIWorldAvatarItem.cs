using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One lobby avatar choice in the profile view; a click makes it the player's lobby avatar.
/// </summary>
public class UIWorldAvatarItem : MonoBehaviour
{
    public Image icon;
    public GameObject selection;
    public UIButton button;

    public string ID { get; private set; }

    private ViewProfile _owner;

    public void Initialize(ViewProfile owner, string id)
    {
        _owner = owner;
        ID = id;
        gameObject.name = "WorldAvatar/" + id;

        var avatar = Database.Characters.GetWorldAvatar(id);
        if (avatar != null)
        {
            icon.sprite = avatar.icon;
        }

        ToggleSelection(false);

        button.onClick.RemoveListener(OnClick);
        button.onClick.AddListener(OnClick);
    }

    public void ToggleSelection(bool isSelected)
    {
        selection.SetActive(isSelected);
    }

    public void OnClick()
    {
        _owner.OnWorldAvatarSelected(ID);
    }
}
