/*
 * Shows the two-item action menu, with the basic attack and the invoker's ability, for the current
 * round input, and turns item clicks into combat selections. Combat and UI events call
 * ToggleActionTarget, which either closes the menu or reads CombatManager's roundInput and calls
 * Initialize and then Open. Initialize rebuilds the item list and sets each item's selection from
 * the current action id. OnClick and CreateSelection send a pending selection and highlight the
 * items again. Open fades in only when the menu was closed, which is why Initialize zeroes item
 * alpha in that case.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class UIActionSelectContainer : MonoBehaviour
{
    public GameObject Content;

    public ActionSelectTooltipItem basic;
    public ActionSelectTooltipItem ability;

    public CanvasGroup SelectionBackgroundGraphics;

    private string _id;
    private CreatureMetadata _creatureData;

    private string _targetId;
    private CreatureMetadata _targetCreatureData;

    private string _actionId;
    public string ActionId => _actionId;
    public CreatureMetadata Invoker => _creatureData;

    private List<ActionSelectTooltipItem> actions;

    private bool isOpen = false;

    #region Unity

    /// <summary>
    /// Each subscription here is paired with a removal in OnDisable; OnSceneLoaded then starts the
    /// menu closed.
    /// </summary>
    private void OnEnable()
    {
        UICombat.TargetSelected += OnTargetAssigned;
        UICombat.TargetUpdated += OnTargetAssigned;
        
        CombatManager.TurnStarted += OnTurnStarted;
        CombatManager.TurnInputStarted += OnTurnInputStarted;
        
        CombatActionManager.OnTargetDeselected += OnTargetDeselected;

        OnSceneLoaded();
    }
    
    private void OnDisable()
    {
        CombatManager.TurnStarted -= OnTurnStarted;
        CombatManager.TurnInputStarted -= OnTurnInputStarted;
        
        UICombat.TargetSelected -= OnTargetAssigned;
        UICombat.TargetUpdated -= OnTargetAssigned;
        
        CombatActionManager.OnTargetDeselected -= OnTargetDeselected;
    }

    private void OnSceneLoaded()
    {
        ToggleActionTarget(false);
    }
    
    private void OnTurnStarted(AttackDataLogsWrapper input)
    {
        ToggleActionTarget(false);
    }

    public void OnTargetAssigned(ContractUserActionInput input)
    {
        ToggleActionTarget(true);
    }

    private void OnTargetDeselected()
    {
        ToggleActionTarget(true);
    }

    /// <summary>
    /// Unlike the other show paths, the start of a new input turn also preselects the basic attack.
    /// </summary>
    private void OnTurnInputStarted(string uniqueId)
    {
        ToggleActionTarget(true, true);
    }

    #endregion

    /// <summary>
    /// Checks run in order. A hide request closes the menu, and so does an auto-battle player. An
    /// empty invoker id returns and leaves the menu as it is. An invoker on TeamB closes it.
    /// Otherwise the menu is rebuilt from roundInput and opened.
    /// </summary>
    private void ToggleActionTarget(bool show, bool preselect = false)
    {
        if (show == false)
        {
            Close();
            return;
        }
        
        string userId = CombatManager.GetContextUser().Id;
        
        if (CombatManager.Instance.PlayerSchemas.ContainsKey(userId))
        {
           var playerData = CombatManager.Instance.PlayerSchemas[userId];
           if (playerData != null && playerData.autoBattle == true)
           {
               Close();
               return;
           }
        }

        var unitId  = CombatManager.Instance.roundInput.invokerId;
        if (string.IsNullOrEmpty(unitId))
        {
            return;
        }
        
        if (CombatManager.GetCreatureById(unitId).Team == TeamType.TeamB)
        {
            Close();
            return;
        }

        var targetId = CombatManager.Instance.roundInput.targetId;
        
        
        var actionId = CombatManager.Instance.roundInput.actionId;

        var instance = Initialize(unitId, targetId, actionId, preselect);
        instance.Open();
    }

    public void Open()
    {
        if (isOpen == false)
        {
            isOpen = true;
            Content.SetActive(true);

            LeanTween.cancel(SelectionBackgroundGraphics.gameObject);
            SelectionBackgroundGraphics.alpha = 0f;
            LeanTween.alphaCanvas(SelectionBackgroundGraphics, 1f, 0.33f)
                .setEaseOutSine();

            // Staggered fade: item i starts after 0.2 + i*0.1 seconds, so item 0 starts at 0.2 s
            // and item 1 at 0.3 s, each taking 0.15 s.
            for (int i = 0; i < actions.Count; i++)
            {
                LeanTween.alphaCanvas(actions[i].group, 1f, 0.15f)
                    .setDelay(0.2f+(i*0.1f))
                    .setEaseOutSine();
            }
        }
    }
    
    public void Close()
    {
        isOpen = false;
        Content.SetActive(false);
    }

    public UIActionSelectContainer Initialize(string id, string target, string actionId, bool preselect)
    {
        // Registers an item, initializes it as selected when its id equals _actionId, and hides it
        // while the menu is closed so that Open can fade it in.
        ActionSelectTooltipItem CreateAbility(string type, ActionSelectTooltipItem item)
        {
            actions.Add(item);
            
            item.Initialize(type, _actionId == type, this);
            
            if (isOpen == false)
            {
                item.group.alpha = 0f;
            }

            return item;
        }
        
        _id = id;
        _creatureData = CombatManager.GetCreatureById(_id).Metadata;

        _targetId = target;
        _actionId = actionId;
        
        // Target metadata is kept only for a direct attack that already has a target; in every
        // other case it is cleared.
        if (_actionId == "direct_attack" && !string.IsNullOrEmpty(_targetId))
        {
            _targetCreatureData = CombatManager.GetCreatureById(_targetId).Metadata;
        }
        else
        {
            _targetCreatureData = null;
        }
        
        // The list is reused across calls; clearing it keeps the two fixed items from being added
        // twice.
        if (actions == null)
        {
            actions = new List<ActionSelectTooltipItem>();
        }
        else
        {
            actions.Clear();
        }


        var basicItem = CreateAbility("direct_attack", basic);
        CreateAbility(_creatureData.Ability, ability);

        if (preselect)
        {
            // Passing fromPreselect keeps the ability description from opening.
            OnClick(basicItem, true);
        }

        return this;
    }

    public void OnClick(ActionSelectTooltipItem item, bool fromPreselect = false)
    {
        var type = item.ActionId;
        
        _actionId = $"{item.ActionId}";

        var action = Database.Characters.GetCombatAction(type);
        
        if (!fromPreselect)
        {
            UICombat.Instance.ToggleAbilityDescriptionContainer(action);
        }
        
        CreateSelection(item.ActionId);
    }

    public void CreateSelection(string type)
    {
        // The pending selection has no target yet, so targetId is empty.
        var contractInput = new ContractUserActionInput
        {
            invokerId = _id,
            targetId = string.Empty,
            actionId = $"{type}",
        };
        
        CombatManager.Instance.combatActionManager.CreatePendingSelection(contractInput);

        // Every item whose ActionId equals the chosen type is highlighted, and all others are
        // cleared.
        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i].ActionId == type)
            {
                actions[i].ToggleSelection(true);
            }
            else
            {
                actions[i].ToggleSelection(false);
            }
        }
    }

    /// <summary>
    /// Completes a targeted selection in one step. It sends the instant selection, highlights the
    /// item matching targetType, closes the last tooltip, cancels the pending selection state and
    /// then locks in.
    /// </summary>
    private void OnInstantFinishTargetSelection(ActionSelectTooltipItem item, string targetId, string targetType)
    {
        ContractUserActionInput contractInput = new ContractUserActionInput
        {
            invokerId = _id,
            targetId = targetId,
            actionId = $"{_actionId}",
        };
        
        CombatManager.Instance.combatActionManager.InstantSelection(contractInput);
        
        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i].ActionId == targetType)
            {
                actions[i].ToggleSelection(true);
            }
            else
            {
                actions[i].ToggleSelection(false);
            }
        }

        UICommon.Instance.CloseLastTooltip();

        CombatManager.Instance.combatActionManager.OnCancel();

        OnLockIn();
    }

    /// <summary>
    /// Lock-in is refused with a message unless the context user acts this turn. Otherwise the
    /// round input is read before OnCancel and passed to SetDecisions ahead of LockIn.
    /// </summary>
    public void OnLockIn()
    {
        if (CombatManager.Instance.ContextUserIsToAct == false)
        {
            GameManager.AddSystemMessage("not your turn!");
            return;
        }

        var lockedInputs = CombatManager.Instance.roundInput;
        
        CombatManager.Instance.combatActionManager.OnCancel();
        CombatManager.Instance.SetDecisions(lockedInputs);
        CombatManager.Instance.LockIn();
    }
}
