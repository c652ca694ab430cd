/*
 * Reopens the character inventory at a saved scroll position and selection by passing both to the
 * view on open and then clearing them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ControllerCharacterInventory : PopupController
{
    public ViewCharacterInventory CharacterInventoryView => view.As<ViewCharacterInventory>();

    private int _lastSelection = -1;
    private bool useLastPosition;
    private double _lastPosition = -1;

    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);
        // Both saved values are reset to -1 right after use. A later open restores something only
        // if SaveScrollPosition or a selection change stores new values.
        CharacterInventoryView.Initialize(useLastPosition ? _lastPosition : -1, _lastSelection,
            OnSelectionChanged);
        _lastPosition = -1;
        _lastSelection = -1;
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public void SaveScrollPosition(double lastPosition, int lastSelection)
    {
        useLastPosition = true;
        _lastPosition = lastPosition;
        _lastSelection = lastSelection;
    }

    /// <summary>
    /// A selection change keeps the new index for the next open but drops any saved scroll
    /// position.
    /// </summary>
    private void OnSelectionChanged(int selection)
    {
        _lastSelection = selection;
        _lastPosition = -1;
    }
}
