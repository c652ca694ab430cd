/*
 * Builds the chat label that follows a user's creature in the world. Init looks up the user's
 * metadata by id for the header and takes the CreatureController from the given world transform.
 * AddMessage reuses a single template bubble, replacing its text and hiding it after 7 seconds, so
 * a new message replaces the one shown. Colors come from an "own" or "other" palette chosen by
 * whether userId matches the profile id, and hovering changes only the header background.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class WorldChatroomChatItem : MonoBehaviour
{
    public TMP_Text chatText;
    public Image bubbleBackground;
}

public class WorldChatRoomItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform Rect { get; private set; }
    public CreatureController CreatureCtrl { get; private set; }
    public Transform WorldTransform { get; private set; }

    public Image titleBackground;
    
    private Transform _content;
    public Transform Content => _content;

    public WorldChatroomChatItem TemplateItem;
    public GameObject parentObj;

    public TMP_Text header;
    public EmojiVisualizer emojiVisualizer;

    private void Awake()
    {
        Rect = GetComponent<RectTransform>();
        // The first child is taken as the content; GetChild throws if the object has no children.
        _content = transform.GetChild(0);
    }

    public void SetFinalPosition(Vector2 final)
    {
        FinalPosition = final;
    }

    public Vector2 FinalPosition { get; private set; }
    public string userId { get; private set; }
    /// <summary>
    /// Looked up on every access, so it follows the current session data instead of a stored value.
    /// </summary>
    public UserMetadata Owner => SessionData.GetUserMetadataInformationById(userId);

    private bool IsContextUser => userId == GameManager.Data.profile.id;
    
    public void Init(string id, Transform worldTransform)
    {
        this.userId = id;
        
        var user = Owner;
        this.header.SetText(GameTextUtility.GetStringInColor(user.FullUsername, user.ChatColor));
        
        this.WorldTransform = worldTransform;
        this.CreatureCtrl = worldTransform.GetComponent<CreatureController>();
        AssignColors();
    }

    public void ReplaceMeta(string id)
    {
        // Keeps the current world transform and reruns Init, which refreshes the header and colors
        // for the new id.
        Init(id, this.WorldTransform);
    }

    public void ShowEmoji(string id)
    {
        emojiVisualizer.ShowEmoji(id);
    }

    public void AddMessage(string message)
    {
        // Add chat bubble.
        var chatBubble = this.TemplateItem;
        // Cancelling tweens on the bubble drops any pending hide from an earlier message, so the
        // 7-second timer restarts.
        LeanTween.cancel(chatBubble.gameObject);

        // The text is written both to the first child's TextMeshProUGUI and to chatText.
        var txtObj = chatBubble.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        txtObj.text = message;
        
        chatBubble.chatText.SetText(message);
        chatBubble.gameObject.SetActive(true);
        
        AssignColors();

        // Hide timer in own object to easier cancel.
        LeanTween.delayedCall(chatBubble.gameObject, 7, () =>
        {
            chatBubble.gameObject.SetActive(false);
        });
    }

    private void AssignColors()
    {
        string chatType = this.IsContextUser ? "own" : "other";
        var palette = Database.Colors.ChatItemPalletes.GetVariation(chatType);

        var tp = this.TemplateItem;
        tp.bubbleBackground.color = palette.GetColor("messageBackground");
        tp.chatText.color = palette.GetColor("messageColor");
        titleBackground.color = palette.GetColor("headerBackground");
        
    }

    public void OnClick()
    {
        var controller = GameManager.PopupOpen<ControllerUserProfile>();

        controller.Initialize(this.userId,
             UICharacter.OpenType.ViewWithOptions);
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover only swaps the header background; the exit handler restores the normal header
        // color from the same palette.
        string chatType = this.IsContextUser ? "own" : "other";
        var palette = Database.Colors.ChatItemPalletes.GetVariation(chatType);
        titleBackground.color = palette.GetColor("headerBackgroundHover");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        string chatType = this.IsContextUser ? "own" : "other";
        var palette = Database.Colors.ChatItemPalletes.GetVariation(chatType);
        titleBackground.color = palette.GetColor("headerBackground");
    }
}
