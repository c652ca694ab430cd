/*
 * Keeps a recycled scrolling list of the players in the current chat room. On enable it waits
 * briefly, empties the list, then fills it with ids from the lobby's user references or, outside
 * the lobby, from combat player schemas that have cached metadata. Join and leave events change
 * the list only after that fill. Each visible row passes its id to its ChatPlayerItemReferences,
 * which does the display.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChatUserListItem
{
    public string id;
}

/// <summary>
/// Looks up the row prefab's ChatPlayerItemReferences once, when the views are collected, so later
/// updates don't search for it again.
/// </summary>
public class MyListItemViewsHolder : BaseItemViewsHolder
{
    public ChatPlayerItemReferences chatPlayerReferences;

    public override void CollectViews()
    {
        base.CollectViews();
        chatPlayerReferences = root.GetComponent<ChatPlayerItemReferences>();
    }
}

public class ChatPlayersAdapter : OSA<BaseParamsWithPrefab, MyListItemViewsHolder>
{
    public SimpleDataHelper<ChatUserListItem> Data { get; private set; }
    /// <summary>
    /// False until the first fill finishes, and set false again on disable; a join handled before
    /// the fill would be wiped by the fill's reset.
    /// </summary>
    private bool isReady;

    // ============== METHODS ================

    #region data modifiers

    /// <summary>
    /// Insert models at the specified index
    /// </summary>
    /// <param name="index"></param>
    /// <param name="items"></param>
    public void AddItemsAt(int index, IList<ChatUserListItem> items)
    {
        Data.InsertItems(index, items);
    }

    /// <summary>
    /// Remove a number of models from a specific index
    /// </summary>
    /// <param name="index"></param>
    /// <param name="count"></param>
    public void RemoveItemsFrom(int index, int count)
    {
        Data.RemoveItems(index, count);
    }

    /// <summary>
    /// Set new models
    /// </summary>
    /// <param name="items"></param>
    public void SetItems(IList<ChatUserListItem> items)
    {
        Data.ResetItems(items);
    }

    #endregion

    protected override void Start()
    {
        // Initialize the Data helper, which provides easier access to the viewsHolders
        Data = new SimpleDataHelper<ChatUserListItem>(this);

        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        StartCoroutine(FetchMoreItemsFromDataSourceAndUpdate());

        // Subscribes only in the lobby, while OnDisable always unsubscribes; removing a handler
        // that was never added does nothing in C#.
        if (GameManager.Instance.UserIsInLobby)
        {
            LobbyRoomManager.JoinedWorldChatRoom += JoinedWorldChatRoom;
            LobbyRoomManager.LeftWorldChatRoom += LeftWorldChatRoom;
        }
    }

    protected override void OnDisable()
    {
        isReady = false;
        // Unsubscribes whatever the scene is now, since the user may have left the lobby since
        // OnEnable.
        LobbyRoomManager.JoinedWorldChatRoom -= JoinedWorldChatRoom;
        LobbyRoomManager.LeftWorldChatRoom -= LeftWorldChatRoom;
    }

    //Relevant lobby events added to update list for this window.
    void LeftWorldChatRoom(UserMetadata owner)
    {
        if (isReady) //dev platform is laggy as bad due how many players/processes happen.
        {
            string leftUserId = owner.id;
            // Scans the whole list and keeps the last index holding the id, so if an id appears
            // twice only the later entry is removed.
            int lastMatch = -1;

            for (int i = 0; i < Data.List.Count; i++)
            {
                if (Data.List[i].id == leftUserId)
                {
                    lastMatch = i;
                }
            }

            if (lastMatch != -1)
            {
                RemoveItemsFrom(lastMatch, 1);
            }
        }
    }

    private void JoinedWorldChatRoom(UserMetadata owner)
    {
        if (isReady)
        {
            var newUser = new List<ChatUserListItem>()
            {
                new ChatUserListItem {id = owner.id}
            };

            // New players are inserted at index 0, the top of the list.
            AddItemsAt(0, newUser);
        }
    }

    IEnumerator FetchMoreItemsFromDataSourceAndUpdate()
    {
        yield return new WaitForSeconds(0.25f); //need this delay for scroll to load properly.

        // The list is emptied before filling, so enabling the list again does not stack a second
        // copy of the players.
        Data.ResetItems(new List<ChatUserListItem>(), false);

        ChatUserListItem[] newItems = null;
        if (GameManager.Instance.UserIsInLobby)
        {
            // The array is sized to the dictionary count and filled in enumeration order, one
            // entry per user reference.
            newItems = new ChatUserListItem[GameManager.LobbyRoomManager.UserReferences.Count];

            int i = 0;
            foreach (var item in GameManager.LobbyRoomManager.UserReferences)
            {
                newItems[i] = new ChatUserListItem { id = item.Value.schema.id };

                i++;
            }
        }
        else
        {
            List<ChatUserListItem> userChat = new List<ChatUserListItem>(); 

            foreach (var player in CombatManager.Instance.PlayerSchemas)
            {
                // Players with no cached metadata are left out, since each row reads its name from
                // that metadata by id.
                UserMetadata user = SessionData.GetUserMetadataInformationById(player.Value.id);

                if (user != null)
                {
                    userChat.Add(new ChatUserListItem() { id = player.Value.id });
                }
            }
            newItems = userChat.ToArray();
        }

        OnDataRetrieved(newItems);
        isReady = true;
    }

    protected override MyListItemViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new MyListItemViewsHolder();
        instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);
        return instance;
    }

    protected override void UpdateViewsHolder(MyListItemViewsHolder newOrRecycled)
    {
        // ItemIndex is the data index the new or recycled holder now shows, and the row is
        // re-initialised from that id every time.
        ChatUserListItem item = Data[newOrRecycled.ItemIndex];

        newOrRecycled.chatPlayerReferences.Initialize(item.id);
    }

    private void OnDataRetrieved(ChatUserListItem[] newItems)
    {
        Data.InsertItemsAtEnd(newItems);
    }
}
