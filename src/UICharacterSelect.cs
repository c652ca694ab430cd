/*
 * Selectable creature card that keeps its active-in-lobby marker in step with NavigationController
 * while enabled. Selecting reports the creature id to the callback passed to Init or, with no
 * callback, opens the character info popup with options.
 */
using System;
using Com.TheFallenGames.OSA.Core;
using UnityEngine;

public class UICharacterSelect : MonoBehaviour
{
    public RectTransform rect;
    public UICharacter character;
    public CreatureMetadata Data { get; private set; }

    private Action<string> _onSelect;

    private void OnEnable()
    {
        NavigationController.ActiveWorldCreatureChanged.AddListener(OnActiveCreatureChanged);
    }

    private void OnDisable()
    {
        NavigationController.ActiveWorldCreatureChanged.RemoveListener(OnActiveCreatureChanged);
    }

    public UICharacterSelect Init(CreatureMetadata data, Action<string> onSelect)
    {
        _onSelect = onSelect;
        
        Data = data;
        character.Init(data);
        character.Selection.gameObject.SetActive(false);
        
        return this;
    }

    public void Swap(CreatureMetadata meta)
    {
        // Swap changes only the creature; the callback from Init stays in place.
        Data = meta;
        character.Selection.gameObject.SetActive(false);
        character.Init(meta);
    }

    private void OnActiveCreatureChanged(string id)
    {
        if (character != null && Data != null)
        {
            // Only the card whose id equals the new active id shows the marker.
            character.ToggleActiveInLobby(id == Data.id);
        }
    }

    public void Refresh()
    {
    }
    
    public void ClearListeners()
    {
    }

    public void OnSelect()
    {
        if (_onSelect != null)
        {
            _onSelect.Invoke(Data.id);
        }
        else
        {
            GameManager.PopupOpen<ControllerCharacterInfo>().Initialize(Data, UICharacter.OpenType.ViewWithOptions);
        }
    }
}
