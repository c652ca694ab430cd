/*
 * Runs a two-step target choice for a combat action. CreatePendingSelection stores the input and
 * raises a start event. A later world click routed to OnWorldTargetSelected fills in the target,
 * ends the selection and hands the input to CombatManager to record and lock in. InstantSelection
 * skips the wait and writes action and target straight into the round input. The selecting flag is
 * static, so all instances share it, while the pending input belongs to each instance.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CombatActionManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared across instances; cleared when a valid creature target is accepted
    /// or the selection is cancelled.
    /// </summary>
    public static bool IsSelectingTarget { get; set; }

    public static TargetSelectionEventHandler OnTargetSelectionStarted;

    public static TargetDeselectionEventHandler OnTargetDeselected;

    public delegate void TargetSelectionEventHandler(ContractUserActionInput input);

    public delegate void TargetDeselectionEventHandler();

    private ContractUserActionInput _pendingInput;
    
    private void OnEnable()
    {
        CombatManager.RoundStarted += OnRoundStarted;
    }

    private void OnDisable()
    {
        CombatManager.RoundStarted -= OnRoundStarted;
    }

    private void OnRoundStarted()
    {
        Refresh();
    }

    public void Initialize()
    {
    }

    public void Refresh()
    {
    }

    public void CreatePendingSelection(ContractUserActionInput input)
    {
        _pendingInput = input;
        // The flag is set before the event fires, so handlers already see a selection in progress.
        IsSelectingTarget = true;
        
        OnTargetSelectionStarted?.Invoke(_pendingInput);

        UICommon.Instance.CloseLastTooltip();
    }
    
    public void InstantSelection(ContractUserActionInput input)
    {
        // This path neither stores a pending input nor touches the selecting flag, so a pending
        // selection that is already open stays open.
        CombatManager.Instance.roundInput.actionId = input.actionId;
        CombatManager.Instance.roundInput.targetId = input.targetId;
        UICombat.TargetSelected?.Invoke(input);
    }

    public void OnWorldTargetSelected(string id)
    {
        // Clicks are accepted only while a selection is open and CombatManager says it is this
        // user's turn, within input time and with the client ready.
        if (!IsSelectingTarget)
            return;

        if (!CombatManager.Instance.ContextUserIsToAct)
            return;

        if (!CombatManager.Instance.IsInputTime)
            return;

        if (!CombatManager.Instance.ClientIsReady)
            return;

        if (!IsSelectingTarget || string.IsNullOrEmpty(id))
            return;

        CombatCreatureController combatCreature = CombatManager.GetCharacterControllerById(id);

        // An unknown id or a creature not marked for selection leaves the selection open, so the
        // user can click again.
        if (combatCreature == null || !combatCreature.IsMarkedForSelection)
            return;
           
        IsSelectingTarget = false;

        _pendingInput.targetId = id;
        
        OnTargetDeselected?.Invoke();
        UICombat.TargetSelected?.Invoke(_pendingInput);
        Refresh();
        
        CombatManager.Instance.combatActionManager.OnCancel();
        CombatManager.Instance.SetDecisions(_pendingInput);
        CombatManager.Instance.LockIn();

        // The pending input is cleared only after SetDecisions and LockIn have received it.
        _pendingInput = null;
    }

    /// <summary>
    /// This does nothing unless a selection is open, and it raises only the deselection event,
    /// never TargetSelected.
    /// </summary>
    public void OnCancel()
    {
        if (!IsSelectingTarget)
            return;

        IsSelectingTarget = false;
        _pendingInput = null;
        OnTargetDeselected?.Invoke();
    }
}
