/*
 * Popup controller that stores the given withdrawal transaction and hands it to its view.
 */
using UnityEngine;

public class ControllerWithdrawalInfo : PopupController
{
    public TransactionDataContent _data;

    public ViewWithdrawalInfo View { get { return view as ViewWithdrawalInfo; } }
    public void Initialize(TransactionDataContent data)
    {
        this._data = data;
        View.Initialize(_data);
    }
}
