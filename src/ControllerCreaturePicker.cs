/*
 * Shows a creature picker and reports the outcome through one callback. A selection reports the
 * chosen id, and closing without a pick reports an empty string.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

using Coffee.UIExtensions;
using TMPro;
using UnityEngine.Networking;
using Vector3 = UnityEngine.Vector3;

public class ControllerCreaturePicker : PopupController
{
    public ViewCreaturePicker View => view as ViewCreaturePicker;

    Action<string> _onSelect;

    private bool didPick = false;
    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);

      
    }

    /// <summary>
    /// Resets the pick flag for this use and returns the controller so calls can be chained.
    /// </summary>
    public ControllerCreaturePicker Initialize(Action<string> onSelect, List<string> ignoreZees)
    {
        didPick = false;

        _onSelect = onSelect;
        View.Initialize(1, ignoreZees);
        return this;
    }

    public void OnCreatureSelected(string id)
    {
        didPick = true;
        _onSelect?.Invoke(id);
        _onSelect = null;
        OnBack();
    }

    /// <summary>
    /// Closing without a pick still invokes the callback, with an empty string. Clearing it
    /// afterwards stops a later close from invoking it again.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        if (didPick == false)
        {
            _onSelect?.Invoke("");
            _onSelect = null;
        }
    }

}
