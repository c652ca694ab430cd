/*
 * Chat panel shared by lobby and combat; it cycles through preset heights remembered per context
 * in PlayerPrefs and feeds a ChatListAdapter. Each enable subscribes to lobby and battle message
 * events, then waits for the room state and rebuilds the list from the room's chat history
 * followed by messages queued while hidden. New messages are appended and auto-scrolled when the
 * message list is showing. Otherwise they are queued in pendingItems until the list is rebuilt or
 * toggled back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIChatroom : MonoBehaviour
{
    /// <summary>
    /// ToggleChatFromUI cycles this through 0 to maxChatSize - 1, so combat only reaches steps 0
    /// and 1 while the lobby reaches all four.
    /// </summary>
    private int chatSize = 1; // 0==closed, 1..3
    List<IncomingChatMessageWrapper> pendingItems = new List<IncomingChatMessageWrapper>();
    /// <summary>
    /// Sender id of the previous message, used so only the first of consecutive messages from one
    /// sender shows an avatar.
    /// </summary>
    private string lastId = "";

    public ChatPlayersAdapter chatPlayersParent;
    public GameObject chatListVisual;
    public ChatListAdapter chatAdapter;

    public Sprite goDown;
    public Sprite goUp;

    public Image ChatResizeBackground; // To switch visual for resize buttons

    public int LastChatSize
    {
        get
        {
            // Lobby and combat keep separate keys with different defaults: step 1 in the lobby,
            // step 0 (closed) in combat.
            int lastchatSize = GameManager.Instance.UserIsInLobby ? PlayerPrefs.GetInt("LOBBY_CHAT", 1) : PlayerPrefs.GetInt("COMBAT_CHAT", 0);
            return Mathf.Clamp(lastchatSize, 0, maxChatSize);
        }
    }

    void Awake()
    {
        chatSize = LastChatSize;
        SetSize();

        chatPlayersParent.gameObject.SetActive(false);
    }

    private void SaveLastChatState()
    {
        if (GameManager.Instance.UserIsInLobby)
        {
            PlayerPrefs.SetInt("LOBBY_CHAT", chatSize);
        }
        else
        {
            PlayerPrefs.SetInt("COMBAT_CHAT", chatSize);
        }
        PlayerPrefs.Save();
    }

    private int maxChatSize
    {
        get
        {
            // Number of height steps: 2 in combat, 4 in the lobby.
            int max = 2;
            if (GameManager.Instance.UserIsInLobby)
            {
                max = 4;
            }

            return max;
        }
    }

    public void ToggleChatFromUI()
    {
        chatSize++;

        // Wraps past the last step: in the lobby 3 goes to 0, in combat 1 goes to 0.
        if (chatSize >= maxChatSize)
        {
            chatSize = 0;
        }

        SetSize();
        SaveLastChatState();
    }

    private void SetSize()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();

        // Save size
        Vector2 size = rectTransform.sizeDelta;

        float minSize = .2f;
        float maxSize = .61f;

        switch (chatSize)
        {
            case 0:
                {
                    Vector2 anchorsMax = rectTransform.anchorMax;
                    anchorsMax.y = minSize;
                    rectTransform.anchorMax = anchorsMax;
                    break;
                }
            case 1:
                {
                    Vector2 anchorsMax = rectTransform.anchorMax;
                    // Sets the top anchor 33% of the way from 0.2 to 0.61, about 0.335 of the
                    // parent's height; step 2 gives about 0.471.
                    anchorsMax.y = Mathf.Lerp(minSize, maxSize, 0.33f);
                    rectTransform.anchorMax = anchorsMax;
                    break;
                }
            case 2:
                {
                    Vector2 anchorsMax = rectTransform.anchorMax;
                    anchorsMax.y = Mathf.Lerp(minSize, maxSize, 0.66f);
                    rectTransform.anchorMax = anchorsMax;
                    break;
                }
            case 3:
                {
                    Vector2 anchorsMax = rectTransform.anchorMax;
                    anchorsMax.y = maxSize;
                    rectTransform.anchorMax = anchorsMax;
                    break;
                }
        }
        
        // The arrow points down on the largest step for the context (3 in the lobby, 1 in combat)
        // and up otherwise.
        ChatResizeBackground.sprite = (chatSize >= maxChatSize - 1) ? goDown : goUp;

        // Restore size
        rectTransform.sizeDelta = size;

        if (chatAdapter != null && chatAdapter.Data != null && chatAdapter.gameObject.activeInHierarchy)
        {
            // Scrolls to the newest message 0.05 s later, over 0.03 s, only when the list has data
            // and is active.
            LeanTween.delayedCall(0.05f, () =>
            {
                chatAdapter.SmoothScrollTo(chatAdapter.Data.Count - 1, 0.03f);
            });
        }
    }
    

    private void OnEnable()
    {
        LobbyRoomManager.NewChatMessage += OnChatMessageAdded;
        BattleInstance.NewChatMessage += OnChatMessageAdded;
        
        StartCoroutine(DelayedActivate());
    }
    
    private void OnDisable()
    {
        LobbyRoomManager.NewChatMessage -= OnChatMessageAdded;
        BattleInstance.NewChatMessage -= OnChatMessageAdded;
    }
    
    private IEnumerator DelayedActivate()
    {
        // Waits two frame ends, then waits until the current lobby or battle room has state; the
        // context is checked again on each poll.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        var connection = GameManager.Connection;
        yield return new WaitWhile(() => GameManager.Instance.UserIsInLobby ? connection.Lobby.Current?.State == null : connection.Battle.Current?.State == null);

        
        // Build the history, since adding single items will trigger the scroll indicator.
        List<IncomingChatMessageWrapper> history = new List<IncomingChatMessageWrapper>();

        if (GameManager.Instance.UserIsInLobby)
        {
            foreach (var entry in GameManager.Connection.Lobby.Current.State.chat.items)
            {
                // Sender metadata comes from SessionData; an entry without a player id is flagged
                // as a system message.
                var sender = SessionData.GetUserMetadataInformationById(entry.Value.playerId);
                
                var data = new IncomingChatMessageWrapper
                {
                    message = entry.Value.message,
                    originalSenderName = entry.Value.meta.name,
                    originalSenderId = entry.Value.playerId,
                    isSystemMessage =  string.IsNullOrEmpty(entry.Value.playerId),
                    sender = sender
                };

                history.Add(data);
            }
        }
        else
        {
            foreach (var entry in GameManager.Connection.Battle.Current.State.chat.items)
            {
                var sender = SessionData.GetUserMetadataInformationById(entry.Value.playerId);
                
                var data = new IncomingChatMessageWrapper
                {
                    message = entry.Value.message,
                    originalSenderName =  entry.Value.meta.name,
                    originalSenderId = entry.Value.playerId,
                    isSystemMessage =  string.IsNullOrEmpty(entry.Value.playerId),
                    sender = sender
                };

                history.Add(data);
            }
        }
        
        
        // Add pending chat messages that came through while the chat was inactive
        // This is handled here so we get the players in the order they joined. 
        
        for (int i=0; i < pendingItems.Count; i++)
        {
            // Queued live messages go after the stored history so they keep their arrival order.
            history.Add(pendingItems[i]);
        }

        pendingItems.Clear();

        
        // The room's history holds the rows shown before the panel was disabled, so it replaces them.
        if (history.Count > 0)
        {
            if (!(chatAdapter.Data == null || chatAdapter.Data.Count == 0))
            {
                chatAdapter.Data.RemoveItems(0, chatAdapter.Data.Count);
            }
            
            chatAdapter.AddItemsAt(0, history);
        }
        
        // Data is only created by AddItemsAt, so with empty history and no earlier rows an empty
        // insert creates it.
        if (chatAdapter.Data == null) chatAdapter.AddItemsAt(0, history);
        chatAdapter.SmoothScrollTo(chatAdapter.Data.Count - 1, 0.5f);
    }
    
    private void OnChatMessageAdded(IncomingChatMessageWrapper msg, bool fromHistory)
    {
        // Not showing commands in the general chat.
        if (msg.message.StartsWith("/")) return;

        // For senders A, A, B, the first A and B show avatars and the second A does not; a missing
        // sender or an empty id never does.
        msg.showAvatar = msg.sender != null && msg.sender.id != lastId &&  !string.IsNullOrEmpty(msg.sender.id);

        // The list takes a message only when the message list is visible, the adapter's Data
        // exists and it is active in the hierarchy; otherwise the message is queued.
        if (chatListVisual.gameObject.activeSelf && chatAdapter.Data != null && chatAdapter.gameObject.activeInHierarchy)
        {
            List<IncomingChatMessageWrapper> items = new List<IncomingChatMessageWrapper>
            {
                msg
            };
        
            chatAdapter.AddItemsAt(chatAdapter.Data.Count, items);

            // Follows the newest message only when the user isn't dragging, no animation is
            // running and vertical velocity is not positive.
            if (!chatAdapter.IsDragging && !chatAdapter.IsAnyAnimationRunning() && chatAdapter.Velocity.y <= 0)
            {
                chatAdapter.SmoothScrollTo(chatAdapter.Data.Count - 1, 0.5f);
            }
        }
        else
        {
            // Save messages to be sent when the chatroom is switched on.
            pendingItems.Add(msg);
        }

        // Updated for queued messages too, so avatar grouping follows arrival order.
        lastId = msg.sender == null ? "" : msg.sender.id;
    }

    public void OnToggleChat()
    {
        chatPlayersParent.gameObject.SetActive(false);
        chatListVisual.gameObject.SetActive(true);

        // If no pending entries are cached, we don't need to do an insert.
        if (pendingItems.Count > 0)
        {
            int index = 0;
            
            // Queued messages go after existing rows, or at 0 when the list is empty or not yet
            // created.
            if (!(chatAdapter.Data == null || chatAdapter.Data.Count == 0))
            {
                index = chatAdapter.Data.Count;
            }
            
            chatAdapter.AddItemsAt(index, pendingItems);
            pendingItems.Clear();
        }
    }

    public void OnTogglePlayers()
    {
        // While the player list is shown the message list is inactive, so incoming messages queue
        // in pendingItems.
        chatPlayersParent.gameObject.SetActive(true);
        chatListVisual.gameObject.SetActive(false);
    }
}
