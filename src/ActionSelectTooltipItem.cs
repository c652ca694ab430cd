/*
 * Shows one selectable combat action in the action menu and passes clicks to its container.
 * Initialize looks up the action by id and reads the invoker's turn count through the container's
 * Invoker. When that count is below the action's cost, it greys the icon and shows how many turns
 * are missing. A click must pass CanClick and the UI lock check, and then the container's OnClick
 * decides which items stay selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ActionSelectTooltipItem : MonoBehaviour, IPointerClickHandler
{
    public CanvasGroup group;
    
    public Image AbilityIcon;
    
    public GameObject Selection;

    public TMP_Text Title;
    
    public TMP_Text Mana;

    public GameObject ManaParent;

    public CanvasGroup PulseParent;

    private UIActionSelectContainer _context;
    
    private bool _isSelected;

    private string actionId;
    public string ActionId => actionId;

    public bool IsSelected => _isSelected;

    public void Initialize(string type, bool isSelected, UIActionSelectContainer context)
    {
        _context = context;
        actionId = type;

        CombatAction action = Database.Characters.GetCombatAction(actionId);

        AbilityIcon.sprite = action.icon;

        CreatureGameData unit = CombatManager.GetCreatureById(context.Invoker.id);
        bool canUnlockAbility = unit.turnsAmount >= action.TurnsCost;

        // The counter shows only for a locked action with a cost. For example, TurnsCost 3 with
        // turnsAmount 1 shows 2 in the error color, and Max keeps the value from going below 0.
        Mana.gameObject.SetActive(action.TurnsCost > 0 && !canUnlockAbility);
        Mana.SetText(Mathf.Max(action.TurnsCost - unit.turnsAmount, 0));

        AbilityIcon.color = canUnlockAbility ? Color.white : new Color(0.6886792f, 0.6886792f, 0.6886792f, 1f);

        Mana.color = canUnlockAbility
            ? Database.Colors.systemMessages.GetColor("mana")
            : Database.Colors.systemMessages.GetColor("error");

        Title.SetText(action.Name);

        ToggleSelection(isSelected);
    }

    /// <summary>
    /// Sets only the flag and the highlight; the container calls this on every item so that only
    /// items matching the chosen action id stay highlighted.
    /// </summary>
    public void ToggleSelection(bool selected)
    {
        _isSelected = selected;
        Selection.SetActive(_isSelected);
    }

    /// <summary>
    /// Returns false once the round input is locked in, or when an unselected action costs more
    /// turns than the invoker has. showErrors controls whether a warning is posted, and an item
    /// that is already selected skips the cost check.
    /// </summary>
    private bool CanClick(bool showErrors = true)
    {
        ContractUserActionInput lockedInputs = CombatManager.Instance.roundInput;
        if (lockedInputs is { isLockedIn: true })
        {
            if (showErrors)
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("already_locked_in"), SystemMessages.MessageType.warning);
            }

            return false;
        }

        var action = Database.Characters.GetCombatAction(actionId);
        // Reads the invoker from the container, as Initialize does, so a click before any round
        // input still finds the creature.
        if (action.TurnsCost > 0 && !IsSelected && CombatManager.GetCreatureById(_context.Invoker.id).turnsAmount < action.TurnsCost)
        {
            if (showErrors)
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("ability_is_on_cooldown"), SystemMessages.MessageType.warning);
            }
            return false;
        }

        return true;
    }

    public void OnInfo()
    {
        string infoText = "";
        var action = Database.Characters.GetCombatAction(actionId);
        
        // Direct attack uses a fixed localized description; any other action shows the invoker
        // creature's ability description.
        if (ActionId == "direct_attack")
        {
            infoText = GameManager.Localization.GetLocalizedValue("descr_attack_direct");
        }
        else
        {
            infoText = CombatManager.GetCreatureById(_context.Invoker.id).Metadata.AbilityData.Description;
        }
        
        GameManager.AddSystemMessage(infoText);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!CanClick())
        {
            return;
        }

        // Checked after CanClick, so the lock-in and cost warnings still appear while the UI is
        // locked.
        if (UICombat.Instance.UIIsLocked)
        {
            return;
        }

        // Highlights at once; the container's OnClick then sets the selection again across all
        // items by action id.
        Selection.SetActive(true);

        _context.OnClick(this);
    }
}
