/*
 * Recycling scroll list of transactions built on OSA. Data is created lazily by Start, AddItemsAt
 * or SetItems, whichever runs first, and its insert, remove and reset calls drive the view
 * updates. When a row becomes visible, UpdateViewsHolder binds the model at its index to the row's
 * TransactionReferenceScript.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Com.TheFallenGames.OSA.DataHelpers;

public class TransactionListAdapter : Com.TheFallenGames.OSA.Core.OSA<Com.TheFallenGames.OSA.CustomParams.BaseParamsWithPrefab, TransactionHolder>
{
	bool didInit;
	
	public SimpleDataHelper<TransactionDataContent> Data { get; private set; }

	protected override void Start()
	{
		if (!didInit)
		{
			Data = new SimpleDataHelper<TransactionDataContent>(this);
			didInit = true;
		}
		
		// Hides the template prefab so that only the instances made in CreateViewsHolder are
		// shown.
		_Params.ItemPrefab.gameObject.SetActive(false);
		
		base.Start();
	}
	
	protected override TransactionHolder CreateViewsHolder(int itemIndex)
	{
		var instance = new TransactionHolder();
		instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);

		return instance;
	}

	protected override void UpdateViewsHolder(TransactionHolder newOrRecycled)
	{
		// ItemIndex indexes into Data, so rows and models stay aligned as long as every change
		// goes through the methods below.
		TransactionDataContent model = Data[newOrRecycled.ItemIndex];

		newOrRecycled.references.Initialize(model);
	}
	
	// Call these on every data change. They will handle the UI updates too
	public void AddItemsAt(int index, IList<TransactionDataContent> items)
	{
		if (!didInit)
		{
			Data = new SimpleDataHelper<TransactionDataContent>(this);
			didInit = true;
		}

		Data.InsertItems(index, items);
	}
	public void RemoveItemsFrom(int index, int count)
	{
		Data.RemoveItems(index, count);
	}
	public void SetItems(IList<TransactionDataContent> items)
	{
		// The list may arrive before Start, e.g. while the avatars page hides the list.
		if (!didInit)
		{
			Data = new SimpleDataHelper<TransactionDataContent>(this);
			didInit = true;
		}
		Data.ResetItems(items);
	}

	void RetrieveDataAndUpdate(int count)
	{
		StartCoroutine(FetchMoreItemsFromDataSourceAndUpdate(count));
	}

	// Waits 0.5 seconds, then inserts the requested amount of empty items
	IEnumerator FetchMoreItemsFromDataSourceAndUpdate(int count)
	{
		yield return new WaitForSeconds(0.5f);

		var items = new List<TransactionDataContent>();
		for (int i = 0; i < count; i++)
		{
			items.Add(new TransactionDataContent());
		}
		
		OnDataRetrieved(items.ToArray());
	}

	// Called by FetchMoreItemsFromDataSourceAndUpdate (above)
	void OnDataRetrieved(TransactionDataContent[] newItems)
	{
		// Inserting at the start puts the new blank rows at the top of the list.
		Data.InsertItemsAtStart(newItems);

	}
}
