/*
 * Drives one grid slot that shows exactly one of: a creature card, an item reward view, an empty
 * background, or a left or right decoration; each Init method switches the others off and hides
 * the notification target. The type field decides what the slot listens to while enabled: item
 * inventory slots follow item selection, inventory slots follow character selection and
 * active-creature changes, and creature picker slots subscribe to neither. Selection callbacks
 * compare the broadcast id with the stored item or metadata to toggle the highlight. A click hands
 * the stored data, or for the creature picker its id, to the popup matching the type.
 */
using UnityEngine;

public class CharacterGridItemSubItem : MonoBehaviour
{
	public enum CharacterListType
	{
		Inventory = 0,
		CreaturePicker = 1,
		ItemInventory = 2
	}

	public CharacterListType type;
	public GameObject selection;
	public GameObject background;
	public UICharacter character;
	public UIReward reward;
	public GameObject decorationRight;
	public GameObject decorationLeft;
	public NotificationTarget target;

	private Item _item;
	private CreatureMetadata _meta;

	/// <summary>
	/// OnDisable reads type again to choose what to unsubscribe, so type must not change while the
	/// slot is enabled.
	/// </summary>
	private void OnEnable()
	{
		if (type == CharacterListType.ItemInventory)
		{
			ViewItemInventory.ItemSelected += OnSelectedChar;
			return;
		}

		if (type == CharacterListType.Inventory)
		{
			ViewCharacterInventory.CharacterSelected += OnSelectedChar;
			NavigationController.ActiveWorldCreatureChanged.AddListener(OnActiveZeeChanged);
		}
	}

	private void OnDisable()
	{
		if (type == CharacterListType.ItemInventory)
		{
			ViewItemInventory.ItemSelected -= OnSelectedChar;
			return;
		}

		if (type == CharacterListType.Inventory)
		{
			ViewCharacterInventory.CharacterSelected -= OnSelectedChar;
			NavigationController.ActiveWorldCreatureChanged.RemoveListener(OnActiveZeeChanged);
		}
	}

	private void OnActiveZeeChanged(string id)
	{
		if (character != null && _meta != null)
		{
			// Marks this slot's creature as active only when the changed id is its own; every
			// other slot clears the marker.
			character.ToggleActiveInLobby(id == _meta.id);
		}
	}

	private void OnSelectedChar(string id)
	{
		if (type == CharacterListType.ItemInventory)
		{
			if (_item == null)
			{
				return;
			}

			// Item slots highlight through the reward view's own selection object.
			reward.Selection.SetActive(_item.ObjectId == id);
			return;
		}

		if (type == CharacterListType.CreaturePicker)
		{
			if (reward != null && reward.Selection != null)
			{
				reward.Selection.SetActive(false);
			}
		}
		else
		{
			if (_meta == null)
			{
				return;
			}

			// Every inventory slot receives the broadcast, so only the slot whose metadata id
			// matches shows its selection.
			selection.SetActive(_meta.id == id);
		}
	}

	public void Initialize(CreatureMetadata meta)
	{
		_meta = meta;
		reward.gameObject.SetActive(false);
		character.gameObject.SetActive(true);
		character.Init(meta);
		decorationLeft.SetActive(false);
		decorationRight.SetActive(false);
		background.SetActive(false);
		target.gameObject.SetActive(false);
	}

	public void Initialize(Item item)
	{
		_item = item;
		character.gameObject.SetActive(false);
		reward.gameObject.SetActive(true);
		reward.Initialize(item, false);
		decorationLeft.SetActive(false);
		decorationRight.SetActive(false);
		background.SetActive(false);
		target.gameObject.SetActive(false);
	}

	public void InitAsEmpty()
	{
		_meta = null;
		_item = null;
		character.gameObject.SetActive(false);
		decorationRight.SetActive(false);
		decorationLeft.SetActive(false);
		background.SetActive(true);
		reward.gameObject.SetActive(false);
		target.gameObject.SetActive(false);
	}

	public void InitAsDecorationRight()
	{
		_meta = null;
		_item = null;
		character.gameObject.SetActive(false);
		decorationRight.SetActive(true);
		decorationLeft.SetActive(false);
		background.SetActive(false);
		reward.gameObject.SetActive(false);
		target.gameObject.SetActive(false);
	}

	public void InitAsDecorationLeft()
	{
		_meta = null;
		_item = null;
		character.gameObject.SetActive(false);
		decorationRight.SetActive(false);
		decorationLeft.SetActive(true);
		reward.gameObject.SetActive(false);
		background.SetActive(false);
		target.gameObject.SetActive(false);
	}

	public void OnClick()
	{
		// Empty and decoration slots clear both fields, so clicks on them do nothing.
		if (_meta == null && _item == null)
		{
			return;
		}

		if (type == CharacterListType.ItemInventory)
		{
			GameManager.CommonUI.Popups.Get<ControllerItemInventory>().ViewInstance<ViewItemInventory>().OnSelect(_item);
			return;
		}

		if (type == CharacterListType.Inventory)
		{
			GameManager.CommonUI.Popups.Get<ControllerCharacterInventory>().ViewInstance<ViewCharacterInventory>().OnSelect(_meta);
			return;
		}

		if (type == CharacterListType.CreaturePicker)
		{
			GameManager.CommonUI.Popups.Get<ControllerCreaturePicker>().OnCreatureSelected(_meta.id);
		}
	}
}
