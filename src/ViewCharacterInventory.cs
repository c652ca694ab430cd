/*
 * Popup that lists the player's creatures in a grid and shows details for the selected one.
 * Initialize fills the grid with rows that alternate between 4 and 3 creatures, pads it with empty
 * rows up to eight, selects a creature and restores the scroll position. OnSelect broadcasts the
 * chosen id through the static CharacterSelected and redraws the detail panel. OnViewCreature
 * saves the scroll and selection through the controller, then opens the character info popup as
 * switchable, passing the selection callback through.
 */
using LucidSight.Runtime.ColyseusSDK.ChatRoomSpace;
using Newtonsoft.Json;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using static ViewCharacterInfo;

public class ViewCharacterInventory : PopupView
{
    private Action<int> _selectionChanged;
    /// <summary>
    /// Invoked with the creature id on every OnSelect.
    /// </summary>
    public static UnityAction<string> CharacterSelected;
    private CreatureMetadata _data;

    public CreatureMetadata SelectedCharacter => _data;

    [SerializeField] public UIStats stats;
    [SerializeField] private UIButton AssignButton;
    [SerializeField] private TMP_Text creatureName;
    [SerializeField] private Image creatureType;
    [SerializeField] private Image evolutionIcon;
    [SerializeField] private TMP_Text creatureLevel;
    [SerializeField] private List<Image> abilityImages;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private TMP_Text xpProgress;
    [SerializeField] private NotificationTarget notifTargetLevelUp;

    [SerializeField] private CharacterGridListAdapter charGridAdapter;

    /// <summary>
    /// A scrollPosition below -0.5 leaves the grid position alone. A lastSelection of -1 selects
    /// the first creature.
    /// </summary>
    public void Initialize(double scrollPosition, int lastSelection, Action<int> selectionChanged)
    {
        _selectionChanged = selectionChanged;

        charGridAdapter.Init();
        // A row closes at 4 or 3 creatures in turn, or at the last creature. With 10 creatures the
        // rows hold 4, 3 and 3, giving insertCounter 3.
        var isWide = true;
        int insertCounter = 0;
        var row = new List<CreatureMetadata>();
        for (int i = 0; i < GameManager.Data.Creatures.Count; i++)
        {
            row.Add(GameManager.Data.Creatures[i]);

            if (row.Count >= (isWide ? 4 : 3) || i == (GameManager.Data.Creatures.Count - 1))
            {
                var batch = new List<CharacterGridListItemData>();
                var p = new CharacterGridListItemData(row);
                batch.Add(p);
                // Each row is appended at the current end, so rows keep creature order.
                var before = (charGridAdapter.Data == null || charGridAdapter.Data.Count == 0) ? 0 : charGridAdapter.Data.Count;
                charGridAdapter.AddItemsAt(before, batch);
                insertCounter++;
                row = new List<CreatureMetadata>();
                isWide = !isWide;
            }
        }

        {
            // Pads the grid to eight rows. With 3 filled rows, 5 empty ones are added; at eight or
            // more filled rows, none are added.
            var emptyCount = 8 - insertCounter;
            for (int i = 0; i < emptyCount; i++)
            {
                var batch = new List<CharacterGridListItemData>();
                var p = new CharacterGridListItemData();
                batch.Add(p);
                var before = (charGridAdapter.Data == null || charGridAdapter.Data.Count == 0) ? 0 : charGridAdapter.Data.Count;
                charGridAdapter.AddItemsAt(before, batch);
            }
        }

        // Indexing Creatures requires at least one creature.
        if (lastSelection == -1)
            lastSelection = 0;

        OnSelect(GameManager.Data.Creatures[lastSelection]);
        _data = GameManager.Data.Creatures[lastSelection];

        InitSelectedChar();

        if (scrollPosition >= -0.5)
            charGridAdapter.SetNormalizedPosition(scrollPosition);
    }

    private void InitSelectedChar()
    {
        creatureName.SetText(_data.Name);
        creatureLevel.SetText($"{GameManager.Localization.GetLocalizedValue("lvl_abbr").ToUpper()} {_data.level}");
        creatureType.sprite = _data.CharacterTypeData.icon;
        xpSlider.SetValueWithoutNotify(1f / _data.TargetExperience * _data.FormattedExperience);
        xpProgress.SetText($"{GameManager.Localization.GetLocalizedValue("exp_abbr").ToUpper()} {_data.FormattedExperience}/{_data.TargetExperience}");
        evolutionIcon.sprite = Database.Sprites.GetSpriteByEvolution(_data.evolution);

        // The assign button is hidden when this creature is already the active one.
        if (GameManager.Data.selectedCreature == _data.id)
            AssignButton.gameObject.SetActive(false);
        else
            AssignButton.gameObject.SetActive(true);

        var actions = _data.Body.AllActions;
        for (int i = 0; i < abilityImages.Count; i++)
        {
            abilityImages[i].sprite = actions[i].icon;

            // Unlocked abilities are white and locked ones dark at 15% alpha; with evolution 1,
            // only icon 0 is unlocked.
            if (((_data.evolution - 1) >= i))
                abilityImages[i].color = Color.white;
            else
                abilityImages[i].color = new Color(0f, 0f, 0f, .15f);
        }

        // A null selection is passed to stats, since this view has no attribute parts.
        stats.Init(null, _data);
    }

    public void OnSelect(CreatureMetadata meta)
    {
        CharacterSelected.Invoke(meta.id);
        _data = meta;
        InitSelectedChar();
    }

    /// <summary>
    /// Re-runs InitSelectedChar so the assign button's visibility is checked again against
    /// GameManager.Data.selectedCreature.
    /// </summary>
    public void OnAssign()
    {
        MainManager.Instance.navigationManager.SelectActiveZee(_data.id);
        InitSelectedChar();
    }

    public void OnViewCreature()
    {
        // Stores the grid's normalized position and the selected creature's list index before the
        // info popup opens.
        controller.As<ControllerCharacterInventory>().SaveScrollPosition(
            charGridAdapter.GetNormalizedPosition(),
            GameManager.Data.Creatures.IndexOf(SelectedCharacter));

        GameManager
            .PopupOpen<ControllerCharacterInfo>(controller, false)
            .Initialize(_data, UICharacter.OpenType.ViewWithOptions, null, true, _selectionChanged);
    }

    public override void Back()
    {
        base.Back();
    }

    /// <summary>
    /// ability is 1-based and unlocked while it is at most evolution. With evolution 2, abilities 1
    /// and 2 open tooltips, matching the white icons at indices 0 and 1.
    /// </summary>
    public void OnAbilityClick(int ability)
    {
        if (ability > _data.evolution)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("ability_locked"), SystemMessages.MessageType.info);
            return;
        }

        var actions = _data.Body.AllActions;
        GameManager
             .CommonUI
             .GetTooltip<UIBasicInfoTooltip>()
             .Initialize(actions[ability - 1].Description)
             .Open();
    }
}
