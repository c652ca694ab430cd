/*
 * Turns global keyboard and world-click events into combat actions. Enter goes to an empty
 * handler. Escape closes tooltips and then closes any open popups, or opens settings if none are
 * open. A world click that is not over UI and not blocked by a locked combat UI casts a ray from
 * the camera. A creature hit by that ray opens its info popup during betting time, and otherwise
 * is offered to the action manager as a target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class CombatInputManager : MonoBehaviour
{
    public Camera camera;

    private void OnEnable()
    {
        GlobalInputManager.OnKeyboardPressed += KeyboardKeyPress;
        GlobalInputManager.WorldClick += MouseLeftPressPerformed;
    }

    private void OnDisable()
    {
        GlobalInputManager.OnKeyboardPressed -= KeyboardKeyPress;
        GlobalInputManager.WorldClick -= MouseLeftPressPerformed;
    }

    private void KeyboardKeyPress(InputAction.CallbackContext ctx)
    {
        if (!ctx.performed)
            return;

        // Only key controls give a key code; any other control yields null, and the event is
        // ignored.
        if ((ctx.control as KeyControl)?.keyCode is { } keyCode)
        {
            switch (keyCode)
            {
                case Key.Enter:
                case Key.NumpadEnter:
                    OnEnterPressed();
                    break;

                case Key.Escape:
                    OnEscPressed();
                    break;

                default:
                    break;
            }
        }
    }

    private void OnEnterPressed()
    {
    }

    private void OnEscPressed()
    {
        // While the combat result popup is open, Escape is ignored completely, so even tooltips
        // stay open.
        if (GameManager.CommonUI.Popups.Get<ControllerCombatResult>().isOpen)
            return;

        GameManager.CommonUI.CloseAllTooltips();

        if (UICommon.Instance.Popups.AnyPopupIsOpen)
            GameManager.PopupCloseAll();
        else
            GameManager.PopupOpen<ControllerSettings>();
    }

    private void MouseLeftPressPerformed(InputAction.CallbackContext ctx)
    {
        MousePressed();
    }

    private void MouseRightPressPerformed(InputAction.CallbackContext ctx)
    {
        MousePressed();
    }

    private void MousePressed()
    {
        if (IsOverUI())
            return;

        if (UICombat.Instance.UIIsLocked)
            return;

        RaycastHit hit;
        // Only the nearest collider counts, so anything in front of a creature blocks its
        // selection.
        if (Physics.Raycast(camera.ScreenPointToRay(GlobalInputManager.GetScreenPosition()), out hit))
        {
            // The component must sit on the same object as the collider that was hit. Otherwise
            // the click is ignored.
            CombatCreatureController target = hit.transform.GetComponent<CombatCreatureController>();

            if (target != null)
            {
                if (CombatManager.Instance.IsBettingTime)
                    GameManager.PopupOpen<ControllerCharacterInfo>().Initialize(target.MetaData,
                        UICharacter.OpenType.ViewOnly);
                else
                    CombatManager.Instance.combatActionManager.OnWorldTargetSelected(target.GameData.Id);
            }
        }
    }

    /// <summary>
    /// Any UI raycast hit at the pointer counts, including non-interactive graphics that are
    /// raycast targets.
    /// </summary>
    public static bool IsOverUI()
    {
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
        {
            position = GlobalInputManager.GetScreenPosition()
        };

        var raycastResults = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);
        return raycastResults.Count > 0;
    }
}
