/*
 * Owns the ZeeActions instance, forwards its input events to GlobalInputManager's static
 * delegates, and rebinds controls at runtime with saved overrides. Awake creates the actions.
 * OnEnable subscribes handlers, enables actions, publishes the wasd and touch-position actions,
 * loads saved overrides for mouse movement and applies the lobby movement setting; OnDisable
 * undoes the subscriptions. StartRebind picks the binding to change, and DoRebind runs the
 * interactive rebind, chaining through every composite part and saving all of the action's
 * bindings after each completed part.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputHandler : MonoBehaviour
{
    public static event Action rebindComplete;
    public static event Action rebindCanceled;
    public static event Action<InputAction, int> rebindStarted;

    /// <summary>
    /// Static so the static rebinding methods can reach it; each Awake replaces it with a new
    /// instance.
    /// </summary>
    public static ZeeActions zeeActions;

    private InputAction mobileMovement;
    private InputAction mouseMovementAction;
    private InputAction keyboardMovement;
    private InputAction worldClickAction;
    private InputAction m_keyboardAction;

    private void Awake()
    {
        // Awake runs before OnEnable, so the actions exist when OnEnable subscribes to them.
        zeeActions = new ZeeActions();
    }


    private void OnEnable()
    {
        mouseMovementAction = zeeActions.ZeeActionMap.MouseMovement;
        mouseMovementAction.performed += OnMovementClick;
        mouseMovementAction.canceled += OnMovementClickCanceled;
        mouseMovementAction.Enable();
        keyboardMovement = zeeActions.ZeeActionMap.KeyboardMovement;
        keyboardMovement.performed += OnKeyboardMovement;
        keyboardMovement.canceled += OnKeyboardMovementCanceled;
        keyboardMovement.Enable();
        // Consumers can poll keyboard movement through GlobalInputManager.wasd as well as receive
        // the forwarded callbacks.
        GlobalInputManager.wasd = keyboardMovement;
        worldClickAction = zeeActions.ZeeActionMap.WorldClick;
        worldClickAction.performed += OnWorldClick;
        worldClickAction.Enable();
        // Only the mouse movement action has its saved overrides loaded here.
        LoadBindingOverride(mouseMovementAction.name);
        InputAction mouseScrollAction = zeeActions.ZeeActionMap.MouseScrollAction;

        mouseScrollAction.performed += MouseScrollPerformed;
        mouseScrollAction.canceled += MouseScrollCancelPerformed;
        mouseScrollAction.Enable();
        // No handlers are attached to the finger-position actions; consumers read them through
        // touch0Position and touch1Position.
        zeeActions.ZeeActionMap.PrimaryFingerPosition.Enable();
        zeeActions.ZeeActionMap.SecondaryFingerPosition.Enable();

        InputAction secondaryContactAction = zeeActions.ZeeActionMap.SecondaryTouchContant;
        secondaryContactAction.Enable();

        GlobalInputManager.touch0Position = zeeActions.ZeeActionMap.PrimaryFingerPosition;
        GlobalInputManager.touch1Position = zeeActions.ZeeActionMap.SecondaryFingerPosition;
        secondaryContactAction.started += OnSecondTouchStarted;
        secondaryContactAction.canceled += OnSecondTouchEnded;

        // The catch-all action bound to "<keyboard>/<key>" fires on any key. It is created on the
        // first enable; later enables reuse it and only resubscribe, because OnDisable removed the
        // handler.
        if (m_keyboardAction == null)
        {
            m_keyboardAction = new InputAction("KeyboardPressAction", InputActionType.Button, "<keyboard>/<key>");
            m_keyboardAction.performed += OnKeyboardPress;
            m_keyboardAction.Enable();
        }
        else
        {
            m_keyboardAction.performed += OnKeyboardPress;
            m_keyboardAction.Enable();
        }


        // A stored lobbyMovement of 0 selects mouse movement and any other value selects keyboard;
        // with no saved settings the flag keeps its current value.
        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if (settings != null)
        {
            GlobalInputManager.IsMouseMovement = settings.lobbyMovement == 0;
        }
    }

    private void OnKeyboardMovement(InputAction.CallbackContext ctx)
    {
        // Each forwarding handler uses ?. so an event with no subscriber is dropped.
        GlobalInputManager.MovementWASD?.Invoke(ctx);
    }

    private void OnKeyboardMovementCanceled(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.MovementWASDCanceled?.Invoke(ctx);
    }

    private void OnKeyboardPress(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.OnKeyboardPressed?.Invoke(ctx);
    }

    private void OnDisable()
    {
        if (zeeActions != null)
        {
            // Disabling the whole asset stops every ZeeActions action. The handlers are then
            // removed so that the next OnEnable does not attach them twice.
            zeeActions.Disable();
            var map = zeeActions.ZeeActionMap;
            map.MouseMovement.performed -= OnMovementClick;
            map.MouseMovement.canceled -= OnMovementClickCanceled;
            map.KeyboardMovement.performed -= OnKeyboardMovement;
            map.KeyboardMovement.canceled -= OnKeyboardMovementCanceled;
            map.WorldClick.performed -= OnWorldClick;
            map.MouseScrollAction.performed -= MouseScrollPerformed;
            map.MouseScrollAction.canceled -= MouseScrollCancelPerformed;
            map.SecondaryTouchContant.started -= OnSecondTouchStarted;
            map.SecondaryTouchContant.canceled -= OnSecondTouchEnded;
        }

        // The keyboard action is not part of zeeActions, so it is unsubscribed and disabled on its
        // own.
        if (m_keyboardAction != null)
        {
            m_keyboardAction.performed -= OnKeyboardPress;
            m_keyboardAction.Disable();
        }

        if (mouseMovementAction != null)
        {
            mouseMovementAction.Disable();
        }

        if (keyboardMovement != null)
        {
            keyboardMovement.Disable();
        }

        if (worldClickAction != null)
        {
            worldClickAction.Disable();
        }
    }


    private void OnSecondTouchStarted(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.OnSecondTouchStarted?.Invoke(ctx);
    }

    private void OnSecondTouchEnded(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.OnSecondTouchEnded?.Invoke(ctx);
    }

    private void MouseScrollPerformed(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.MouseScrollPerformed?.Invoke(ctx);
    }

    private void MouseScrollCancelPerformed(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.MouseScrollCancelPerformed?.Invoke(ctx);
    }

    private void OnMovementClick(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.MouseMovement?.Invoke(ctx);
    }

    private void OnMovementClickCanceled(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.MouseMovementCanceled?.Invoke(ctx);
    }

    private void OnWorldClick(InputAction.CallbackContext ctx)
    {
        GlobalInputManager.WorldClick?.Invoke(ctx);
    }

    /// <summary>
    /// Does nothing except log when the action name is unknown or bindingIndex is past the end. For
    /// a composite header, rebinding starts at the part right after it and runs through every part.
    /// For example, a header at 1 with parts 2 to 5 rebinds 2, 3, 4 and 5 in turn. Any other
    /// binding is rebound alone.
    /// </summary>
    public static void StartRebind(string actionName, int bindingIndex, TMP_Text statusText, bool excludeMouse,
        string[] rebindKeys)
    {
        var action = zeeActions.asset.FindAction(actionName);
        if (action == null || action.bindings.Count <= bindingIndex)
        {
            Debug.Log("Couldn't find action or binding");
            return;
        }

        // check if binding is a compound
        if (action.bindings[bindingIndex].isComposite)
        {
            // get the index of the first non-composite binding
            var firstPartIndex = bindingIndex + 1;
            // A composite header with no parts after it starts no rebind.
            if (firstPartIndex < action.bindings.Count && action.bindings[firstPartIndex].isPartOfComposite)
            {
                DoRebind(action, firstPartIndex, statusText, true, excludeMouse, rebindKeys);
            }
        }
        else
        {
            DoRebind(action, bindingIndex, statusText, false, excludeMouse, rebindKeys);
        }
    }

    /// <summary>
    /// Shows a prompt in statusText when one is given, then listens for a new control on one
    /// binding; allCompositeParts makes each completion move on to the next composite part.
    /// </summary>
    private static void DoRebind(InputAction actionToRebind, int bindingIndex, TMP_Text statusText,
        bool allCompositeParts, bool excludeMouse, string[] rebindKeys)
    {
        if (actionToRebind == null || bindingIndex < 0)
            return;

        if (statusText != null)
        {
            // For both branches, a key from rebindKeys is used only when the array is longer than
            // bindingIndex and its first entry is non-empty, and that first entry is the one used.
            // Otherwise a composite part uses "press_" plus its lowercased name (part "Up" gives
            // "press_up"), and a plain binding uses the action's expected control type as the key.
            if (actionToRebind.bindings[bindingIndex].isPartOfComposite)
            {
                if (rebindKeys.Length > bindingIndex && string.IsNullOrEmpty(rebindKeys[0]) == false)
                {
                    statusText.text = GameManager.Localization.GetLocalizedValue(rebindKeys[0]);
                }
                else
                {
                    var bindingName = actionToRebind.bindings[bindingIndex].name;
                    statusText.text = GameManager.Localization.GetLocalizedValue("press_" + bindingName.ToLower());
                }
            }
            else
            {
                if (rebindKeys.Length > bindingIndex && string.IsNullOrEmpty(rebindKeys[0]) == false)
                {
                    statusText.text = GameManager.Localization.GetLocalizedValue(rebindKeys[0]);
                }
                else
                {
                    statusText.text = GameManager.Localization.GetLocalizedValue(actionToRebind.expectedControlType);
                }
            }
        }

        // disable action 
        actionToRebind.Disable();

        var rebind = actionToRebind.PerformInteractiveRebinding(bindingIndex)
            .OnComplete(
                operation =>
                {
                    // The operation is disposed inside its own callback. rebindComplete fires
                    // before the next part starts and before the overrides are saved.
                    actionToRebind.Enable();
                    operation.Dispose();

                    rebindComplete?.Invoke();
                    
                    if (allCompositeParts)
                    {
                        var nextBindingIndex = bindingIndex + 1;
                        if (nextBindingIndex < actionToRebind.bindings.Count &&
                            actionToRebind.bindings[nextBindingIndex].isPartOfComposite)
                        {
                            // The nested call disables the action again and starts listening
                            // before SaveBindingOverride below runs. Each part is therefore saved
                            // as it completes, even if a later part is canceled.
                            DoRebind(actionToRebind, nextBindingIndex, statusText, allCompositeParts, excludeMouse,
                                rebindKeys);
                        }
                    }

                    SaveBindingOverride(actionToRebind);
                }
            ).OnCancel(
                operation =>
                {
                    // Canceling restores the action and saves nothing; parts already completed in
                    // the chain keep their saved overrides.
                    actionToRebind.Enable();
                    operation.Dispose();
                    rebindCanceled?.Invoke();
                }
            );

        // Escape cancels the rebind instead of being taken as the new binding.
        rebind.WithCancelingThrough("<Keyboard>/escape");

        // With excludeMouse, controls matching the path "Mouse" are ignored while listening.
        if (excludeMouse)
            rebind.WithControlsExcluding("Mouse");

        // Listeners learn which action and binding index are being rebound before listening
        // starts.
        rebindStarted?.Invoke(actionToRebind, bindingIndex);

        rebind.Start();
    }

    /// <summary>
    /// Creates zeeActions if needed so UI can show binding names before any handler has awoken. The
    /// action name must exist in the asset.
    /// </summary>
    public static string GetBindingName(string actionName, int bindingIndex)
    {
        if (zeeActions == null)
            zeeActions = new ZeeActions();

        var action = zeeActions.asset.FindAction(actionName);
        return action.GetBindingDisplayString(bindingIndex);
    }

    /// <summary>
    /// Loads the stored key bindings or starts empty, then writes an entry for every binding index
    /// of the action, whether or not it has an override. Each key joins the action map's string
    /// form, the action name and the index.
    /// </summary>
    private static void SaveBindingOverride(InputAction action)
    {
        var settings = FileSaveManager.LoadSettings<KeyBindingsSettingsClass>("KeyBindingsSettings");

        if (settings == null)
        {
            settings = new KeyBindingsSettingsClass();
        }

        for (var i = 0; i < action.bindings.Count; i++)
        {
            settings.AddOrOverride(action.actionMap + action.name + i.ToString(),
                action.bindings[i].overridePath);
        }

        settings.Save();
    }

    /// <summary>
    /// Reads the same keys SaveBindingOverride writes. It applies each non-empty stored path to its
    /// binding index and leaves bindings with no stored path at their defaults. The action name
    /// must exist in the asset.
    /// </summary>
    public static void LoadBindingOverride(string actionName)
    {
        if (zeeActions == null)
            zeeActions = new ZeeActions();

        var settings = FileSaveManager.LoadSettings<KeyBindingsSettingsClass>("KeyBindingsSettings");

        if (settings == null)
        {
            settings = new KeyBindingsSettingsClass();
        }

        var action = zeeActions.asset.FindAction(actionName);

        for (var i = 0; i < action.bindings.Count; i++)
        {
            var binding = settings.GetBinding(action.actionMap + action.name + i.ToString());
            if (string.IsNullOrEmpty(binding) == false)
            {
                action.ApplyBindingOverride(i, binding);
            }
        }
    }

    /// <summary>
    /// For a composite header, removes the overrides of the parts that follow it and stops at the
    /// first binding that is not a part. For example, a header at 1 with parts 2 to 5 and a plain
    /// binding at 6 clears 2 to 5. A plain binding loses only its own override. The action's
    /// bindings are saved again afterwards.
    /// </summary>
    public static void ResetBinding(string actionName, int bindingIndex)
    {
        var action = zeeActions.asset.FindAction(actionName);

        if (action == null || action.bindings.Count <= bindingIndex)
        {
            Debug.Log("Could not find action or binding");
            return;
        }

        // check if its a composite, if so then start from first part
        if (action.bindings[bindingIndex].isComposite)
        {
            for (int i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++)
            {
                action.RemoveBindingOverride(i);
            }
        }
        else
        {
            action.RemoveBindingOverride(bindingIndex);
        }

        SaveBindingOverride(action);
    }
}
