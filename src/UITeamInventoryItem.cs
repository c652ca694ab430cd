using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One team in the team list: its three creature slots and the select, edit, delete and
/// make-primary buttons. In edit mode a click on a slot opens the creature picker and the pick
/// replaces that slot in Data.creatures; leaving edit mode sends the roster.
/// </summary>
public class UITeamInventoryItem : MonoBehaviour
{
    public const int SlotCount = 3;

    public UIButton selectButton;
    public UIButton editButton;
    public UIButton removeButton;
    public UIButton setPrimaryButton;

    /// <summary>
    /// One button and card per slot, matched by index.
    /// </summary>
    public UIButton[] slotButtons = new UIButton[SlotCount];
    public UICharacter[] slotCharacters = new UICharacter[SlotCount];

    public GameObject selection;
    public GameObject editMark;
    public GameObject primaryMark;

    /// <summary>
    /// The team shown; the same object as in GameManager.Data.teams, so edits reach the saved
    /// teams.
    /// </summary>
    public TeamData Data { get; private set; }

    private Action<string> _onSelect;
    private Action<string> _onEditStateChange;
    private Action<UITeamInventoryItem> _onRemove;
    private Action<string> _onSetPrimary;
    private UIViewTeamInventory _owner;

    private bool IsEditing => _owner.IsInEditMode && _owner.editModeTeam == Data.id;

    public void Init(string teamId, Action<string> onSelect, Action<string> onEditStateChange,
        Action<UITeamInventoryItem> onRemove, Action<string> onSetPrimary, UIViewTeamInventory owner)
    {
        Data = GameManager.Data.GetTeamData(teamId);
        if (Data.creatures == null)
        {
            Data.creatures = new List<string>();
        }

        _onSelect = onSelect;
        _onEditStateChange = onEditStateChange;
        _onRemove = onRemove;
        _onSetPrimary = onSetPrimary;
        _owner = owner;

        gameObject.name = "Team/" + teamId;

        selectButton.onClick.AddListener(() => _onSelect?.Invoke(Data.id));
        editButton.onClick.AddListener(() => _onEditStateChange?.Invoke(Data.id));
        removeButton.onClick.AddListener(() => _onRemove?.Invoke(this));
        setPrimaryButton.onClick.AddListener(() => _onSetPrimary?.Invoke(Data.id));

        for (int i = 0; i < slotButtons.Length; i++)
        {
            int slot = i;
            if (slotButtons[i] != null)
            {
                slotButtons[i].onClick.AddListener(() => OnSlotClicked(slot));
            }
        }

        Refresh();
    }

    /// <summary>
    /// Shows the slots and marks from Data and the owner's selected and edited team.
    /// </summary>
    public void Refresh()
    {
        if (Data == null)
        {
            return;
        }

        bool editing = IsEditing;
        selection.SetActive(_owner.SelectedTeam == Data.id);
        editMark.SetActive(editing);
        primaryMark.SetActive(Data.isActive);
        // The active team cannot be deleted or activated again.
        removeButton.gameObject.SetActive(!Data.isActive);
        setPrimaryButton.gameObject.SetActive(!Data.isActive);

        for (int i = 0; i < slotCharacters.Length; i++)
        {
            var character = slotCharacters[i];
            if (character == null)
            {
                continue;
            }

            CreatureMetadata meta = null;
            if (i < Data.creatures.Count && !string.IsNullOrEmpty(Data.creatures[i]))
            {
                meta = GameManager.Data.GetCreatureById(Data.creatures[i]);
            }

            character.gameObject.SetActive(meta != null);
            if (meta != null)
            {
                character.Init(meta, false);
            }
        }
    }

    /// <summary>
    /// Sends the edited roster and ends edit mode; used when the list closes while this team is
    /// still being edited.
    /// </summary>
    public void SaveLastLayout()
    {
        if (!IsEditing)
        {
            return;
        }

        _owner.IsInEditMode = false;
        _owner.editModeTeam = "";
        _owner.Controller.UpdateTeam(Data.id, _owner.GetRosterByTeam(Data.id));
    }

    /// <summary>
    /// Outside edit mode a slot click selects the team. In edit mode it opens the picker without the
    /// creatures already in the team; picking one puts it in the slot, closing the picker keeps the
    /// slot as it was.
    /// </summary>
    private void OnSlotClicked(int slot)
    {
        if (!IsEditing)
        {
            _onSelect?.Invoke(Data.id);
            return;
        }

        var ignore = new List<string>();
        for (int i = 0; i < Data.creatures.Count; i++)
        {
            if (i != slot && !string.IsNullOrEmpty(Data.creatures[i]))
            {
                ignore.Add(Data.creatures[i]);
            }
        }

        GameManager.PopupOpen<ControllerCreaturePicker>(_owner.Controller, true).Initialize(id =>
        {
            if (string.IsNullOrEmpty(id) || this == null)
            {
                return;
            }

            // A slot past the end of the list fills the next free place, so the list has no gaps.
            if (slot < Data.creatures.Count)
            {
                Data.creatures[slot] = id;
            }
            else if (Data.creatures.Count < SlotCount)
            {
                Data.creatures.Add(id);
            }

            Refresh();
        }, ignore);
    }
}
