/*
 * A recycling list of leaderboard rows, built on OSA, with a separate row for the local player
 * that stays in view. Data holds the models. OSA asks CreateViewsHolder for row views and
 * UpdateViewsHolder to fill them through LeaderboardItemLocator.Initialize. Each Update, after the
 * base scrolling step, localItem follows the player's visible row, clamped to the viewport's top
 * or bottom edge. When that row is off screen, localItem is pinned to the bottom or top by
 * comparing the first visible rank with localPosition. Start, AddItemsAt or SetItems creates Data,
 * whichever runs first.
 */
using System.Collections;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using UnityEngine;

public class LeaderboardListAdapter : OSA<BaseParamsWithPrefab, LeaderboardListItemHolder>
{
    public SimpleDataHelper<LeaderboardListItemModel> Data { get; private set; }
    public RectTransform localItem;

    /// <summary>
    /// The local player's rank, set from outside and compared with visible ranks to choose where
    /// the off-screen local row is pinned.
    /// </summary>
    public long localPosition;

    /// <summary>
    /// Guards against creating Data twice between Start and AddItemsAt.
    /// </summary>
    bool didInit;

    protected override void Start()
    {
        if (didInit == false)
        {
            Data = new SimpleDataHelper<LeaderboardListItemModel>(this, true);
            didInit = true;
        }

        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        if (localItem != null)
        {
            // Moved to last sibling every frame so it draws above the recycled rows.
            localItem.transform.SetAsLastSibling();
            LeaderboardListItemHolder visibleItem = null;
        
            // Looks for a visible row whose Id matches the signed-in profile; visibleItem stays
            // null when that row is off screen.
            for (int i = 0; i < _VisibleItems.Count; i++)
            {
                var item = _VisibleItems[i];
                if (item.references.Id == GameManager.Data.profile.id)
                {
                    visibleItem = item;
                    break;
                }
            }

            // local item is visible
            if (visibleItem != null)
            {
                // These are the positions half a row in from the top and bottom edges. With a row
                // height of 100 and a viewport of 800, max is -50 and min is -750. A row at y -20
                // is clamped to -50, a row at -780 is clamped to -750, and a row at -300 is copied
                // as is.
                float max = -(visibleItem.root.sizeDelta.y / 2f);
                float min = -GetViewportSize() +  visibleItem.root.sizeDelta.y / 2f;
                // we scrolled up
                if (visibleItem.root.anchoredPosition.y > max)
                {
                    // Anchored across the top with horizontal offsets zeroed, so the row spans the
                    // full width.
                    localItem.anchorMin = new Vector2(0,1);
                    localItem.anchorMax = new Vector2(1,1);
                    Vector2 omax = localItem.offsetMax;
                    Vector2 omin = localItem.offsetMin;
                    omax.x = 0;
                    omin.x = 0;
                    localItem.offsetMax = omax;
                    localItem.offsetMin = omin;
                    localItem.anchoredPosition = new Vector2(0, max);
                }
                // we scrolled down
                else if (visibleItem.root.anchoredPosition.y < min)
                {
                    localItem.anchorMin = new Vector2(0,1);
                    localItem.anchorMax = new Vector2(1,1);
                    Vector2 omax = localItem.offsetMax;
                    Vector2 omin = localItem.offsetMin;
                    omax.x = 0;
                    omin.x = 0;
                    localItem.offsetMax = omax;
                    localItem.offsetMin = omin;
                    localItem.anchoredPosition = new Vector2(0, min);
                }
                // there is no need to scroll, we able to see the local profile normally so we just mimic it's position
                else
                {
                    // Copies anchors, size and position so the pinned row lies exactly over the
                    // real one.
                    localItem.anchorMin = visibleItem.root.anchorMin;
                    localItem.anchorMax = visibleItem.root.anchorMax;
                    localItem.sizeDelta = visibleItem.root.sizeDelta;
                    localItem.anchoredPosition = visibleItem.root.anchoredPosition;
                }
            }
            // local item is not visible, put it at top or bottom
            // bottom
            else
            {
                // The local player is off screen: if the first visible rank is better than the
                // player's, they are further down and pinned to the bottom. An empty list pins
                // the row to the top.
                if (_VisibleItems.Count > 0 && _VisibleItems[0].references.Rank < localPosition)
                {
                    localItem.anchorMin = new Vector2(0,0);
                    localItem.anchorMax = new Vector2(1, 0);
                    Vector2 omax = localItem.offsetMax;
                    Vector2 omin = localItem.offsetMin;
                    omax.x = 0;
                    omin.x = 0;
                    localItem.offsetMax = omax;
                    localItem.offsetMin = omin;
                    // Sits half its own height above the bottom anchor, for example 50 for a row
                    // 100 tall.
                    localItem.anchoredPosition = new Vector2(0, localItem.sizeDelta.y / 2f);
                }
                // top
                else
                {
                    localItem.anchorMin = new Vector2(0,1);
                    localItem.anchorMax = new Vector2(1,1);
                    Vector2 omax = localItem.offsetMax;
                    Vector2 omin = localItem.offsetMin;
                    omax.x = 0;
                    omin.x = 0;
                    localItem.offsetMax = omax;
                    localItem.offsetMin = omin;
                    // Sits half its own height below the top anchor, for example -50 for a row 100
                    // tall.
                    localItem.anchoredPosition = new Vector2(0, -(localItem.sizeDelta.y /2f));
                }
            }   
        }
    }

    protected override LeaderboardListItemHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new LeaderboardListItemHolder();
        // Instantiates the row prefab under the content; view collection in the holder fills
        // references.
        instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex, true);

        return instance;
    }


    protected override void UpdateViewsHolder(LeaderboardListItemHolder newOrRecycled)
    {
        // Recycled holders are refilled with the model at their new index, always as ordinary rows
        // because isLocalItem is left false.
        var model = Data[newOrRecycled.ItemIndex];
        newOrRecycled.references.Initialize(model);
    }

    public void AddItemsAt(
        int index,
        IList<LeaderboardListItemModel> items)
    {
        // Adding items may come before Start, so Data is created here if needed.
        if (didInit == false)
        {
            Data = new SimpleDataHelper<LeaderboardListItemModel>(this, true);
            didInit = true;
        }
        Data.InsertItems(index, items);
    }

    public void RemoveItemsFrom(int index, int count)
    {
        // Data must already exist, so call this only after Start, AddItemsAt or SetItems.
        Data.RemoveItems(index, count);
    }

    public void SetItems(IList<LeaderboardListItemModel> items)
    {
        // SetItems can run before Start; Start then keeps the helper it creates.
        if (Data == null)
        {
            Data = new SimpleDataHelper<LeaderboardListItemModel>(this, true);
            didInit = true;
        }
        Data.ResetItems(items);
    }

    void RetrieveDataAndUpdate(int count)
    {
        // After half a second, appends a new array of count entries to the end of Data.
        StartCoroutine(FetchMoreItemsFromDataSourceAndUpdate(count));
    }
    private IEnumerator FetchMoreItemsFromDataSourceAndUpdate(int count)
    {
        yield return new WaitForSeconds(.5f);
        var newItems = new LeaderboardListItemModel[count];
        OnDataRetrieved(newItems);
    }
    void OnDataRetrieved(LeaderboardListItemModel[] newItems)
    {
        Data.InsertItemsAtEnd(newItems);
    }
}
