/*
 * OSA list adapter for the character grid. Each row's views holder is built from the prefab, and
 * on every bind the row is shifted horizontally by index parity and its CharacterGridItem is
 * filled from that row's data. Data is created on the first AddItemsAt call, so RemoveItemsFrom
 * and SetItems need an earlier insert.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CharacterGridListAdapter : OSA<BaseParamsWithPrefab, CharacterGridListHolder>
{
	private bool didInit;
	public SimpleDataHelper<CharacterGridListItemData> Data { get; private set; }
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override CharacterGridListHolder CreateViewsHolder(int itemIndex)
	{
		var instance = new CharacterGridListHolder();
		instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);
		return instance;
	}
	
	protected override void UpdateViewsHolder(CharacterGridListHolder newOrRecycled)
	{
		// Odd rows, such as row 3, are offset to -140 and drawn as couple rows with end
		// decorations; even rows sit at -45 and use every slot.
		bool isOnOddIndex = newOrRecycled.ItemIndex % 2 != 0;

		if (isOnOddIndex)
		{
			newOrRecycled.gridItem.contentOffset.anchoredPosition = new Vector2(-140, 0);
		}
		else
		{
			newOrRecycled.gridItem.contentOffset.anchoredPosition = new Vector2(-45, 0);
		}
		
		var model = Data[newOrRecycled.ItemIndex];
		
		// If both lists are set, creatures win; a row with neither shows all its slots empty.
		if (model.creatureMetas != null)
		{
			newOrRecycled.gridItem.Initialize(model.creatureMetas, isOnOddIndex);
		}
		else if (model.itemsData != null)
		{
			newOrRecycled.gridItem.Initialize(model.itemsData, isOnOddIndex);
		}
		else
		{
			newOrRecycled.gridItem.InitAsEmpty(isOnOddIndex);
		}
	}

	public void AddItemsAt(int index, IList<CharacterGridListItemData> items)
	{
		if (!didInit)
		{
			Data = new SimpleDataHelper<CharacterGridListItemData>(this);
			didInit = true;
		}
		
		Data.InsertItems(index, items);     
	}
	
	public void RemoveItemsFrom(int index, int count)
	{
		Data.RemoveItems(index, count); 
	}

	public void SetItems(IList<CharacterGridListItemData> items)
	{
		Data.ResetItems(items);
	}
	
	private void OnDataRetrieved(CharacterGridListItemData[] newItems)
	{
		Data.InsertItemsAtEnd(newItems);
	}
}
