/*
 * Fills one row of grid slots (SubItems) from creature metadata or items. In a couple row, the
 * first slot becomes a right decoration and the last a left decoration, and data fills only the
 * slots between them. Otherwise every slot takes data in order. Slots left over once the list runs
 * out are set empty, and entries beyond the available slots are not shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterGridItem : MonoBehaviour
{
	public RectTransform contentOffset;
	public List<CharacterGridItemSubItem> SubItems;

	public void InitAsEmpty(bool isCoupleIndex)
	{
		if (isCoupleIndex)
		{
			SubItems[0].InitAsDecorationRight();
			SubItems[SubItems.Count - 1].InitAsDecorationLeft();

			for (int i = 1; i < SubItems.Count - 1; i++)
			{
				SubItems[i].InitAsEmpty();
			}

			return;
		}

		for (int i = 0; i < SubItems.Count; i++)
		{
			SubItems[i].InitAsEmpty();
		}
	}

	public void Initialize(List<CreatureMetadata> creatureMetas, bool isCoupleIndex)
	{
		if (isCoupleIndex)
		{
			SubItems[0].InitAsDecorationRight();
			SubItems[SubItems.Count - 1].InitAsDecorationLeft();

			int dataIndex = 0;

			for (int i = 1; i < SubItems.Count - 1; i++)
			{
				// Count - 1 >= dataIndex means dataIndex < Count. With 5 slots and 2 entries,
				// slots 1 and 2 get entries 0 and 1, and slot 3 is set empty.
				if (creatureMetas.Count - 1 >= dataIndex)
				{
					SubItems[i].Initialize(creatureMetas[dataIndex]);
				}
				else
				{
					SubItems[i].InitAsEmpty();
				}

				dataIndex++;
			}

			return;
		}

		for (int i = 0; i < SubItems.Count; i++)
		{
			if (creatureMetas.Count - 1 >= i)
			{
				SubItems[i].Initialize(creatureMetas[i]);
			}
			else
			{
				SubItems[i].InitAsEmpty();
			}
		}
	}

	public void Initialize(List<Item> items, bool isCoupleIndex)
	{
		if (isCoupleIndex)
		{
			SubItems[0].InitAsDecorationRight();
			SubItems[SubItems.Count - 1].InitAsDecorationLeft();

			int dataIndex = 0;

			for (int i = 1; i < SubItems.Count - 1; i++)
			{
				if (items.Count - 1 >= dataIndex)
				{
					SubItems[i].Initialize(items[dataIndex]);
				}
				else
				{
					SubItems[i].InitAsEmpty();
				}

				dataIndex++;
			}

			return;
		}

		for (int i = 0; i < SubItems.Count; i++)
		{
			if (items.Count - 1 >= i)
			{
				SubItems[i].Initialize(items[i]);
			}
			else
			{
				SubItems[i].InitAsEmpty();
			}
		}
	}
}
