/*
 * Reopens the item inventory at a scroll position saved through SaveScrollPosition. The view
 * receives the position on open, and it is then reset to -1.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ControllerItemInventory : PopupController
{
    public ViewItemInventory ItemInventoryView => view.As<ViewItemInventory>();

    private bool useLastPosition;
    private double _lastPosition = -1;
    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);
        // After the first save useLastPosition stays true, but -1 is passed unless a new position
        // has been saved since the last open.
        ItemInventoryView.Initialize(useLastPosition ? _lastPosition : -1);
        _lastPosition = -1;
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public void SaveScrollPosition(double lastPosition)
    {
        useLastPosition = true;
        _lastPosition = lastPosition;
    }
}
