using TMPro;
using UnityEngine;

/// <summary>
/// Settings row for one input binding: shows the bound control, starts an interactive rebind (the
/// next key or button pressed becomes the binding; Escape cancels) and resets it to the default.
/// </summary>
public class UIKeyRebind : MonoBehaviour
{
    /// <summary>
    /// Action in the ZeeActionMap, e.g. "MouseMovement" or "KeyboardMovement".
    /// </summary>
    public string actionName;

    /// <summary>
    /// Binding of the action; a composite's index rebinds all its parts one after another.
    /// </summary>
    public int bindingIndex;

    public bool excludeMouse;

    /// <summary>
    /// Optional localization key for the "press a key" prompt.
    /// </summary>
    public string[] rebindKeys = new string[0];

    public TMP_Text bindingText;
    public UIButton rebindButton;
    public UIButton resetButton;

    private void Awake()
    {
        rebindButton.onClick.AddListener(StartRebind);
        resetButton.onClick.AddListener(ResetBinding);
    }

    private void OnEnable()
    {
        InputHandler.rebindComplete += Refresh;
        InputHandler.rebindCanceled += Refresh;
        Refresh();
    }

    private void OnDisable()
    {
        InputHandler.rebindComplete -= Refresh;
        InputHandler.rebindCanceled -= Refresh;
    }

    public void StartRebind()
    {
        InputHandler.StartRebind(actionName, bindingIndex, bindingText, excludeMouse, rebindKeys ?? new string[0]);
    }

    public void ResetBinding()
    {
        InputHandler.ResetBinding(actionName, bindingIndex);
        Refresh();
    }

    /// <summary>
    /// Shows the current binding, e.g. "W/A/S/D" for the movement composite.
    /// </summary>
    public void Refresh()
    {
        bindingText.text = InputHandler.GetBindingName(actionName, bindingIndex);
    }
}
