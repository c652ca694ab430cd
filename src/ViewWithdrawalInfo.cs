/*
 * Popup view for one withdrawal. Initialize shows the creation and unlock times, the amount with
 * the secondary-currency icon, a shortened wallet, the state, and whether it can be removed.
 * OnCancel asks the server to remove the withdrawal held by the controller. On success it credits
 * the amount back as TemporaryCurrency, removes the entry from the profile popup, clears the
 * controller's data and closes. On failure it shows the server's error.
 */
using System;
using TMPro;
using UnityEngine.UI;
using static ZeeverseContracts;

public class ViewWithdrawalInfo : PopupView
{
    public TMP_Text createdAt;
    public TMP_Text amount;
    public TMP_Text walletAdress;
    public TMP_Text date;
    public TMP_Text status;
    private TransactionDataContent _data;
    public UIButton removeBtn;
    public Image icon;

    public ControllerWithdrawalInfo Controller => controller as ControllerWithdrawalInfo;

    public void Initialize(TransactionDataContent data)
    {
        // DateTime.Parse reads the text with the current culture and throws if it cannot be
        // parsed.
        var createAt = DateTime.Parse(data.created_at);
        createdAt.SetText(createAt.ToShortDateString() + " " + createAt.ToShortTimeString());

        var item = Database.Items.GetItemByType(ItemType.SecondaryCurrency);
        icon.sprite = item.Icon;
        amount.color = item.textColor;
        var unlocksAt = DateTime.Parse(data.unlocks_at);

        amount.text = data.amount.ToString();

        var wallet = data.wallet;
        // Wallets of 14 or more characters show their first and last six. A 42-character address
        // becomes 6 + 4 dots + 6 = 16 characters.
        if (wallet.Length >= 14)
        {
            var prefix = wallet.Substring(0, 6);
            var postfix = wallet.Substring(wallet.Length - 6, 6);
            wallet = prefix + "...." + postfix;
        }

        walletAdress.SetText(wallet);
        status.SetText(data.State);
        date.SetText(unlocksAt.ToShortDateString() + " " + unlocksAt.ToShortTimeString());
        // Removal is offered only while the withdrawal is pending.
        removeBtn.SetInteractionState(data.IsPending);
    }

    public void OnCancel()
    {
        GameManager.Connection.Zeeverse.RemoveWithdrawal(Controller._data.id, OnCancelWithdrawal);
    }

    private void OnCancelWithdrawal(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            GameManager.Data.AddCurrency(Controller._data.amount, ItemType.TemporaryCurrency, "withdrawal", "unknown");
            GameManager.CommonUI.Popups.Get<ControllerProfile>().RemoveWithdrawal(Controller._data.id);
            Controller._data = null;

            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("withdrawal_removed"));
            Back();
        }
        else
        {
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);
        }
    }
}
