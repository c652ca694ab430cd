using System;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using UnityEngine;

public class ChatListItemViewsHolder : BaseItemViewsHolder
{
    public ChatItem chatItem;

    public override void CollectViews()
    {
        base.CollectViews();
        chatItem = root.GetComponent<ChatItem>();
    }
}

/// <summary>
/// Recycling list of the chat messages of the current room, oldest first.
/// </summary>
public class ChatListAdapter : OSA<BaseParamsWithPrefab, ChatListItemViewsHolder>
{
    /// <summary>
    /// Null until the first AddItemsAt.
    /// </summary>
    public SimpleDataHelper<IncomingChatMessageWrapper> Data { get; private set; }

    /// <summary>
    /// Insert messages at the specified index; the first call creates Data.
    /// </summary>
    public void AddItemsAt(int index, IList<IncomingChatMessageWrapper> items)
    {
        if (Data == null)
        {
            Data = new SimpleDataHelper<IncomingChatMessageWrapper>(this, true);
        }

        Data.InsertItems(index, items);
    }

    protected override ChatListItemViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new ChatListItemViewsHolder();
        instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);
        return instance;
    }

    /// <summary>
    /// Rows are recycled, so each one is refilled from its message: the time, the sender and the
    /// text, on the palette of own, other or system messages.
    /// </summary>
    protected override void UpdateViewsHolder(ChatListItemViewsHolder newOrRecycled)
    {
        IncomingChatMessageWrapper item = Data[newOrRecycled.ItemIndex];

        var time = DateTimeOffset.FromUnixTimeMilliseconds(item.timestamp).LocalDateTime.ToString("HH:mm");

        string senderName = item.originalSenderName;
        if (string.IsNullOrEmpty(senderName) && item.sender != null)
        {
            senderName = item.sender.FullUsername;
        }

        string senderId = item.sender != null ? item.sender.id : item.originalSenderId;
        string avatar = item.sender != null ? item.sender.avatar : null;

        newOrRecycled.chatItem.Init(time, senderName ?? "", item.message, GetColor(item, senderId), item.showAvatar, avatar, senderId);
    }

    private static Color GetColor(IncomingChatMessageWrapper item, string senderId)
    {
        string chatType;
        if (item.isSystemMessage)
        {
            chatType = "system";
        }
        else if (GameManager.Data != null && GameManager.Data.profile != null && senderId == GameManager.Data.profile.id)
        {
            chatType = "own";
        }
        else
        {
            chatType = "other";
        }

        var palette = Database.Colors.ChatItemPalletes.GetVariation(chatType) ?? Database.Colors.ChatItemPalletes.GetVariation("other");
        return palette != null ? (Color)palette.GetColor("messageBackground") : Color.white;
    }
}
