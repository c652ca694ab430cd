/*
 * Row model for the character grid that holds either creature metadata or items; the empty
 * constructor leaves both null, which the adapter draws as an empty row.
 */
using System.Collections.Generic;


public class CharacterGridListItemData
{
	public List<CreatureMetadata> creatureMetas;
	public List<Item> itemsData;
	
	public CharacterGridListItemData()
	{ 
		this.creatureMetas = null;
		this.itemsData = null;
	}
	
	public CharacterGridListItemData(List<CreatureMetadata> metas)
	{
		this.creatureMetas = metas;
		this.itemsData = null;
	}

	public CharacterGridListItemData(List<Item> items)
	{
		this.itemsData = items;
		this.creatureMetas = null;
	}
}
