/*
 * Views holder for one grid row; it caches the row root's CharacterGridItem when OSA collects the
 * views.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomAdapters.GridView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterGridListHolder : BaseItemViewsHolder
{
	public CharacterGridItem gridItem;


	public override void CollectViews()
	{
		base.CollectViews();
		
		gridItem = root.gameObject.GetComponent<CharacterGridItem>();
	}
}
