/*
 * Popup that shows one creature's name, level, XP bar, evolution icon, ability icons, attribute
 * parts, stats and level-up and evolve buttons. Initialize stores the open options, then calls
 * Refresh, which rebuilds every widget from a CreatureMetadata. Refresh asks PhotoStudio for a
 * render texture only when the creature id changes, and starts a coroutine that sets the attribute
 * icons once PhotoStudio's body video exists. When the popup is switchable, OnLeft and OnRight
 * cycle through GameManager.Data.Creatures with wraparound and report the new index through the
 * selection callback. OnUpgradeResponse writes a server upgrade result into the local creature,
 * spends currency and refreshes.
 */
using DG.Tweening;
using LucidSight.Runtime.ColyseusSDK.ChatRoomSpace;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static ZeeverseContracts;
using UnityEngine.Playables;

public class ViewCharacterInfo : PopupView
{
    private UserMetadata _userMeta;
    private UICharacter.OpenType _openType;
    /// <summary>
    /// False until the first Initialize has run Refresh once. It is passed to each attribute part's
    /// Initialize and Refresh.
    /// </summary>
    private bool hasOpenedBefore;
    private bool _switchable;
    private Action<int> _selectionChanged;
    private bool isDragging;
    /// <summary>
    /// Set at the end of every Refresh and cleared by a 0.33 second delayed call. While it is set,
    /// OnLeft and OnRight ignore input.
    /// </summary>
    private bool nextIsLocked;
    /// <summary>
    /// Id of the creature whose render texture is shown. Refresh skips requesting a new renderer
    /// when the id matches.
    /// </summary>
    private string lastRenderId;
    /// <summary>
    /// Index into GameManager.Data.Creatures when switchable, otherwise 0.
    /// </summary>
    private int selectedCreature = 0;
    private CreatureMetadata _data;

    public ControllerCharacterInfo Controller => controller as ControllerCharacterInfo;

    public enum StatType
    {
        Hitpoints, Damage, Defense, Karma, Speed
    }

    public UIStats stats;
    [SerializeField] private RawImage creatureFace;
    [SerializeField] private UIAttributePart[] parts;
    [SerializeField] private GameObject AttributeToggler;
    [SerializeField] private GameObject Features;

    [SerializeField] private TMP_Text creatureName;
    [SerializeField] private Image creatureType;
    [SerializeField] private Image evolutionIcon;
    [SerializeField] private TMP_Text creatureLevel;
    [SerializeField] private List<Image> abilityImages;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private TMP_Text xpProgress;
    [SerializeField] private NotificationTarget notifTargetLevelUp;
    [SerializeField] private NotificationTarget notifTargetEvolve;

    public UIButton leftBtn;

    public UIButton rightButton;
    [SerializeField] private UIButton LevelUp;
    [SerializeField] private UIButton EvolveUp;
    [SerializeField] private Image upgradeCurrency;
    [SerializeField] private Image evolveCurrency;
    public AudioData UpgradeSound;
    public AudioData EvolveSound;

    /// <summary>
    /// Resets every attribute part with SilentSelect before refreshing. When switchable, the index
    /// comes from IndexOf, which gives -1 for a creature not in the list. From -1, OnRight moves to
    /// 0 and OnLeft wraps to the last index.
    /// </summary>
    public void Initialize(
        CreatureMetadata data, 
        UICharacter.OpenType openType = UICharacter.OpenType.ViewWithOptions, 
        UserMetadata user = null,
        bool switchable = false,
        Action<int> selectionChanged = null)
    {
        _selectionChanged = selectionChanged;
        _switchable = switchable;
        _data = data;
        _userMeta = user;
        _openType = openType;

        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].SilentSelect();
        }

        leftBtn.gameObject.SetActive(switchable);
        rightButton.gameObject.SetActive(switchable);

        if (switchable)
        {
            selectedCreature = GameManager.Data.Creatures.IndexOf(data);
        }
        else
        {
            selectedCreature = 0;
        }

        Refresh(data);
        // Set only after the first Refresh, so that first Refresh passes false to the parts.
        hasOpenedBefore = true;
    }

    public void Refresh()
    {
        Refresh(_data);
    }
    private void OnDisable()
    {
        // Clearing the id makes the next Refresh request a fresh renderer, even for the same
        // creature.
        lastRenderId = "";
        PhotoStudio.Instance.StopRenderer(_data);
    }

    public void OnDragStarted()
    {
        isDragging = true;
        PhotoStudio.Instance.OnDragStarted();
        PhotoStudio.Instance.ToggleDrag(true);
    }

    public void OnDragEnded()
    {
        isDragging = false;
        PhotoStudio.Instance.ToggleDrag(false);
    }

    private void Refresh(CreatureMetadata data)
    {
        _data = data;

        // Ownership means the creature is found by id in the player's data. View-only mode or an
        // unowned creature hides both upgrade buttons.
        var owned = GameManager.Data.GetCreatureById(data.id) != null;
        var upgradeCurrency = Database.Items.GetItemById(Database.Config.config.UPGRADE_PRICE_CURRENCY_ID.ToString());
        // Mobs, bosses and creatures with null or empty attributes count as special. For them, the
        // toggler, the features and all parts are hidden.
        var isSpecial = data.Body.isMob || data.Body.isBoss || data.attributes == null || data.attributes.Length == 0;

        AttributeToggler.SetActive(!isSpecial);
        Features.SetActive(!isSpecial);

        if (isSpecial)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].gameObject.SetActive(false); // Set all attribute objects to inactive
            }
        }
        else
        {
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].gameObject.SetActive(true); // Set all attribute objects to active
            }
        }

        if (_openType == UICharacter.OpenType.ViewOnly || !owned)
        {
            LevelUp.gameObject.SetActive(false);
            EvolveUp.gameObject.SetActive(false);
        }
        else
        {
            LevelUp.gameObject.SetActive(data.HasNotReachedMaxLevel);
            EvolveUp.gameObject.SetActive(!data.HasReachedMaxEvolution);

            // Checks run in order: too little experience, then currency below LevelUpPrice, else
            // enabled. Only the first failing reason is shown.
            if (data.experience < data.TargetExperience)
                LevelUp.SetInteractionState(false, 0.5f, GameManager.Localization.GetLocalizedValue("not_enough_experience"));
            else if (GameManager.Data.profile.GetCurrecy(upgradeCurrency.itemType) < _data.LevelUpPrice)
                LevelUp.SetInteractionState(false, 0.5f, $"{GameManager.Localization.GetLocalizedValue("not_enough")} {upgradeCurrency.GetName()}");
            else
                LevelUp.SetInteractionState(true, 0.5f);

            // In alpha release this overrides the level-up state set above, disabling it with no
            // reason text.
            if (GameManager.IsAlphaRelease)
            {
                LevelUp.SetInteractionState(false, 0.5f);
                EvolveUp.SetInteractionState(false, 0.5f, GameManager.Localization.GetLocalizedValue("evolving_is_disabled_in_pre_alpha_release"));

            }
            else
            {
                EvolveUp.SetInteractionState(data.CanEvolve, 0.5f, GameManager.Localization.GetLocalizedValue("not_enough_levels_to_evolve"));
            }

            
        }

        // Prices are written even when the buttons are hidden.
        LevelUp.Title.SetText(data.LevelUpPrice);
        EvolveUp.Title.SetText(Database.Dungeons.Settings.evolvePrice);

        // Captures the parts' selection state before they are re-initialized below. The renderer
        // and the stats both use this snapshot.
        var selected = this.parts.Select(find => find.IsSelected).ToArray();
        creatureName.SetText(data.Name);
        creatureLevel.SetText($"{GameManager.Localization.GetLocalizedValue("lvl_abbr").ToUpper()} {data.level}");
        creatureType.sprite = data.CharacterTypeData.icon;
        // Slider value is FormattedExperience divided by TargetExperience; for example, 30 of 120
        // gives 0.25.
        xpSlider.SetValueWithoutNotify(1f / data.TargetExperience * data.FormattedExperience);
        xpProgress.SetText($"{GameManager.Localization.GetLocalizedValue("exp_abbr").ToUpper()} {data.FormattedExperience}/{data.TargetExperience}");
        evolutionIcon.sprite = Database.Sprites.GetSpriteByEvolution(data.evolution);

        if (lastRenderId != data.id)
        {
            var renderTexture = PhotoStudio.Instance.GetRenderer(data, selected);
            creatureFace.texture = renderTexture;
            lastRenderId = data.id;
        }

        // Ability i is fully opaque when evolution - 1 >= i. With evolution 2, icons 0 and 1 are
        // white and the rest are half transparent. actions needs at least as many entries as
        // abilityImages.
        var actions = data.Body.AllActions;
        for (int i = 0; i < abilityImages.Count; i++)
        {
            abilityImages[i].sprite = actions[i].icon;
            if (((data.evolution - 1) >= i))
                abilityImages[i].color = Color.white;
            else
                abilityImages[i].color = new Color(1f, 1f, 1f, .5f);
        }

        for (int i = 0; i < parts.Length; i++)
        {
            // The isSpecial test comes first, so data.attributes is never read when it is null.
            // Parts past the attribute count are hidden.
            if (isSpecial || (i >= data.attributes.Length))
            {
                parts[i].gameObject.SetActive(false);
                continue;
            }

            if (data.attributes[i] == null)
            {
                parts[i].gameObject.SetActive(false);
                continue;
            }

            // Attribute names are indexed with the same i as attributes.
            parts[i].Initialize(data.attributes[i], data.Body.attributeNames[i], hasOpenedBefore);
        }

        stats.Init(selected, data);
        // Badges appear only for owned creatures. The non-short-circuit & still evaluates both
        // sides.
        notifTargetLevelUp.gameObject.SetActive((data.EnoughExperienceToLevelUp) & owned);
        notifTargetEvolve.gameObject.SetActive((data.CanEvolve) & owned);
        // The local upgradeCurrency item shadows the Image field, so this.upgradeCurrency is the
        // Image. Both currency images get the upgrade currency's icon.
        evolveCurrency.sprite = this.upgradeCurrency.sprite = upgradeCurrency.GetIcon();

        // A new coroutine starts on every Refresh.
        StartCoroutine(SetAttributeIcons());
        nextIsLocked = true;
        LeanTween.delayedCall(.33f, () => { nextIsLocked = false; });
    }

    /// <summary>
    /// Waits until PhotoStudio has a body video, then names each part's icon after the matching
    /// attribute mesh. Only indices the body video has are set.
    /// </summary>
    private IEnumerator SetAttributeIcons()
    {
        yield return new WaitUntil(() => PhotoStudio.Instance.BodyVideo != null);
        for (int i = 0; i < parts.Length; i++)
        {
            if (PhotoStudio.Instance.BodyVideo.attributes.Length > i)
                parts[i].SetIcon(PhotoStudio.Instance.BodyVideo.attributes[i].sharedMesh.name);
        }
    }

    /// <summary>
    /// Evolving and levelling up from this view only show a feature-disabled message.
    /// </summary>
    public void OnEvolveUp()
    {
        GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("feature_disabled"), SystemMessages.MessageType.info);
    }

    public void OnLevelUp()
    {
        GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("feature_disabled"), SystemMessages.MessageType.info);
    }

    /// <summary>
    /// Failed responses are ignored. The price is read from _data before _data is replaced by the
    /// local creature, so it is the pre-upgrade level's price. The server's experience and level
    /// are copied onto the local instance before Refresh.
    /// </summary>
    private void OnUpgradeResponse(ZeeverseAPIResponse obj)
    {
        if (!obj.Success)
        {
            return;
        }
        var res = JsonUtility.FromJson<UpgradeResponseContainer>(obj.text);
        // Spend local amount
        var price = _data.LevelUpPrice;
        // Get local instance NFT
        var localCreature = GameManager.Data.GetCreatureById(res.item.creature.id);
        // Update server data
        localCreature.experience = res.item.creature.experience;
        localCreature.level = res.item.creature.level;
        _data = localCreature;

        var upgradeCurrency = Database.Items.GetItemById(Database.Config.config.UPGRADE_PRICE_CURRENCY_ID.ToString());
        GameManager.Data.SpendCurrency(price, upgradeCurrency.itemType, "level_up", _data.visual);

        GameManager.AddSystemMessage(
            GameManager.Localization.GetLocalizedValue("creature_upgraded_to_level", _data.level),
            SystemMessages.MessageType.success
        );

        Refresh();

        // The level-up notification is removed only once the upgraded creature lacks experience
        // for another level.
        if (!localCreature.EnoughExperienceToLevelUp)
        {
            NotificationRegistry.Instance.RemoveFromSequence("upgrade_zee", 1, 1, _data.id);
        }

        UpgradeSound?.Play();
        PhotoStudio.Instance.BodyVideo.TriggerAnimation(BodyBehaviour.AnimationType.Hurt);

        // The team view refreshes only when a main UI instance exists.
        if (UIMain.Instance != null)
        {
            UIMain.Instance.RefreshTeam();
        }
    }

    /// <summary>
    /// ability is 1-based; values above 1 show a locked message. Ability 1 shows the description of
    /// actions[0].
    /// </summary>
    public void OnAbilityClick(int ability)
    {
        if (ability > 1)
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

    public void OnSeeNameClick()
    {
        GameManager
             .CommonUI
             .GetTooltip<UIBasicInfoTooltip>()
             .Initialize(_data.Name)
             .Open();
    }

    public void OnButtonCombat()
    {
        Back();
    }

    /// <summary>
    /// Ignored while dragging. The new state is the inverse of the first part's selection, applied
    /// to all parts; if part 0 is selected, everything is deselected. Stats are then rebuilt from
    /// the new selection.
    /// </summary>
    public void UIToggleAllAttributes()
    {
        if (isDragging) return;

        var toggled = !parts[0].IsSelected;
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].CustomToggle(toggled);
            parts[i].Refresh(hasOpenedBefore);
        }

        var selected = this.parts.Select(find => find.IsSelected).ToArray();
        stats.Init(selected, _data);
    }

    /// <summary>
    /// Last valid index; with 5 creatures it is 4.
    /// </summary>
    private int MaxCreature => GameManager.Data.Creatures.Count - 1;
    public void OnRight()
    {
        if (nextIsLocked) return;
        if (!_switchable) return;
        // Wraps past the end: with 5 creatures, index 4 goes to 0. The callback fires before _data
        // changes.
        selectedCreature = (++selectedCreature) > MaxCreature ? 0 : selectedCreature;
        _selectionChanged?.Invoke(selectedCreature);
        _data = GameManager.Data.Creatures[selectedCreature];
        Refresh();
    }

    public void OnLeft()
    {
        if (nextIsLocked) return;
        if (!_switchable) return;
        // Wraps below zero: index 0 goes to MaxCreature.
        selectedCreature = (--selectedCreature) < 0 ? MaxCreature : selectedCreature;
        _selectionChanged?.Invoke(selectedCreature);
        _data = GameManager.Data.Creatures[selectedCreature];
        Refresh();
    }
}
