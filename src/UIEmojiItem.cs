using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One emoji button in the emoji panel; a click shows the emoji over the player in the current
/// room. The panel stays open, so several emojis can be sent in a row.
/// </summary>
public class UIEmojiItem : MonoBehaviour
{
    public const string ButtonId = "MainUI/Emoji/Select";

    public Image icon;
    public UIButton button;

    public string Id { get; private set; }

    public void Initialize(string id, Sprite sprite, EmojiController owner)
    {
        Id = id;
        icon.sprite = sprite;
        gameObject.name = "Emoji/" + id;

        button.buttonId = ButtonId;
        button.onClick.RemoveListener(OnClick);
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        GameManager.Connection.SendEmoji(Id);
    }
}
