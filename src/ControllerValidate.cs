/*
 * Controller for a confirmation dialog. Initialize passes texts and options to the view and stores
 * one callback per button, returning itself so calls can be chained. Each button runs its
 * callback, if any, then closes the popup unless keepPopup was set.
 */
using TMPro;
using UnityEngine;

public class ControllerValidate : PopupController
{
    private System.Action 
        _callbackNegative, 
        _callbackPositive;

    public ViewValidate ValidateView { get { return view.As<ViewValidate>(); } }

    private bool _keepPopup;

    public ControllerValidate Initialize(
        string validate_title,
        string validate_descr, 
        string positive_btn_text, 
        string negative_btn_text, 
        System.Action callbackNegative, 
        System.Action callbackPositive, 
        bool keepPopup = false,
        bool disableCloseButton = false,
        bool useGraphics = true)
    {
        ValidateView.Initialize(validate_title, validate_descr, positive_btn_text, negative_btn_text, disableCloseButton, useGraphics);
        _keepPopup = keepPopup;
        this._callbackNegative = callbackNegative;
        this._callbackPositive = callbackPositive;
        return this;
    }

    public override void OnClose()
    {
        base.OnClose();
        // Callbacks are cleared on close, so reusing this popup never runs the previous dialog's
        // callbacks.
        _callbackNegative = null;
        _callbackPositive = null;
    }

    public void OnPositive()
    {
        if (_callbackPositive != null)
        {
            _callbackPositive.Invoke();
        }
        // With keepPopup, the dialog stays open after either button and must be closed elsewhere.
        if (!_keepPopup)
        {
            OnBack();
        }
    }
    public void OnNegative()
    {
        if (_callbackNegative != null)
        {
            _callbackNegative.Invoke();
        }
        if (!_keepPopup)
        {
            OnBack();
        }
    }    
}
