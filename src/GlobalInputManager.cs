/*
 * Holds static input state shared across the game. InputHandler fills the action references and
 * invokes the callback delegates, and other code subscribes to those delegates or reads touch and
 * wasd directly. GetScreenPosition reads the touchscreen only when IsEditorSimulator is true; that
 * method returns false, so the mouse position is used.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GlobalInputManager
{
    public static bool IsMouseMovement { get; set; }

    public int LobbyMovementControls
    {
        get => _lobbyMovementControls;
        private set => _lobbyMovementControls = value;
    }

    public delegate void ZeeInputCallback(InputAction.CallbackContext ctx);

    
    public static ZeeInputCallback MouseMovement;
    public static ZeeInputCallback MouseMovementCanceled;
    public static ZeeInputCallback MovementWASD;
    public static ZeeInputCallback MovementWASDCanceled;
    public static ZeeInputCallback WorldClick;
    public static ZeeInputCallback MouseScrollPerformed;
    public static ZeeInputCallback MouseScrollCancelPerformed;
    public static InputAction touch0Position;
    public static InputAction touch1Position;
    public static InputAction wasd;
    public static ZeeInputCallback OnSecondTouchStarted;
    public static ZeeInputCallback OnSecondTouchEnded;
    public static ZeeInputCallback OnKeyboardPressed;
    private InputAction m_keyboardAction;

    /// <summary>
    /// This is a separate field from InputHandler.zeeActions; DisableAction and EnableAction act on
    /// this one, so it must be assigned before either is called.
    /// </summary>
    public static ZeeActions zeeActions;
    public int _lobbyMovementControls;

    private InputAction zee_mouseScrollAction;
    private InputAction zee_mouseRightClickAction;
    private InputAction touch1Contact;

    public void DisableAction()
    {
        zeeActions.ZeeActionMap.MouseMovement.Disable();
    }

    public void EnableAction()
    {
        zeeActions.ZeeActionMap.MouseMovement.Enable();
    }

    public static Vector2 GetScreenPosition()
    {
        if (IsEditorSimulator())
        {
            return Touchscreen.current.position.ReadValue();
        }

        return Mouse.current.position.ReadValue();
    }

    public static bool IsEditorSimulator()
    {
        return false;
    }
}
