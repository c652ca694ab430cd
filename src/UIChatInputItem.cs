/*
 * Chat input box that listens to a global keyboard event while enabled: Enter focuses the field
 * when it is unfocused or sends its text when it is focused, and Escape removes focus. Sent text
 * starting with "/" is treated as a command, where only "/anim " followed by a name sends an
 * animation. Any other text goes out as a chat message from the local user id and the field is
 * cleared.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class UIChatInputItem : MonoBehaviour
{
    public GameObject Content;
    
    public TMP_InputField _inputField;

    public TMP_InputField InputField => _inputField;

    public bool IsFocusedToChat => _inputField.isFocused;

    private void OnEnable()
    {
        GlobalInputManager.OnKeyboardPressed += KeyboardKeyPress;
        // Each enable starts with the field unfocused, so the first Enter press focuses it instead
        // of sending.
        _inputField.DeactivateInputField();
    }

    private void OnDisable()
    {
        GlobalInputManager.OnKeyboardPressed -= KeyboardKeyPress;
    }

    public void OnEndEdit(string input)
    {

    }

    public void OnDeselect(string input)
    {
    }

    public void OnSelect()
    {
    }

    // Chat Commands
    private void SendChatMessage(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return;
        }

        if (input.StartsWith("/"))
        {
            if (input.StartsWith("/anim "))
            {
                int charactersBeforeArgument = "/anim ".Length;
                // Requires at least one character after the prefix: "/anim " alone is dropped,
                // while "/anim wave" sends "wave". Other slash commands are ignored.
                if (input.Length < charactersBeforeArgument + 1)
                {
                    return;
                }

                string animation = input.Substring(charactersBeforeArgument);
                GameManager.Connection.SendAnimation(animation);
            }
        }
        else
        {
            // In the lobby, chat is dropped while the navigation manager has no controller, and
            // the typed text stays in the field.
            if (GameManager.Instance.UserIsInLobby && MainManager.Instance.navigationManager.Controller == null)
            {
                return;
            }
            
            GameManager.Connection.SendChatMessage(GameManager.Data.UserMeta.id, input);
            _inputField.SetTextWithoutNotify("");
        }
    }

    public void OnEnterPressedUI()
    {
        SendChatMessage(_inputField.text);
    }

    public void OnEnterPressed()
    {
        if (!_inputField.isFocused)
        {
            _inputField.ActivateInputField();
        }
        else
        {
            SendChatMessage(_inputField.text);
        }
    }

    public void OnEscapePressed()
    {
        if (_inputField.isFocused)
        {
            _inputField.DeactivateInputField();
        }
    }

    public void Test1()
    {
        _inputField.ActivateInputField();
    }

    public void Test2()
    {
        _inputField.DeactivateInputField();
    }

    private void KeyboardKeyPress(InputAction.CallbackContext ctx)
    {
        if (ctx.performed)
        {
            // Events from controls that are not keys produce null here and are ignored.
            Key? pressedKey = (ctx.control as UnityEngine.InputSystem.Controls.KeyControl)?.keyCode;
            if (pressedKey != null)
            {
                switch (pressedKey.Value)
                {
                    case Key.NumpadEnter:
                    case Key.Enter:
                    {
                        OnEnterPressed();
                        break;
                    }
                    case Key.Escape:
                    {
                        OnEscapePressed();
                        break;
                    }
                }
            }
        }
    }
}
