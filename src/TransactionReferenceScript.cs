/*
 * Fills one transaction row with the currency icon and amount, a shortened wallet, the status and
 * the unlock date, all tinted by status. Initialize stores the data so that OnInfoClick can pass
 * it to a withdrawal info popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransactionReferenceScript : MonoBehaviour
{
    public const string green = "9daf1e";
    public const string red = "ea5959";
    public const string blue = "419ad6";
    
    public TMP_Text amount;
    public TMP_Text walletAdress;
    public TMP_Text date;
    public TMP_Text status;
    
    public Image iconPositive;
    public Image iconNegative;
    public Image icon;
    
    private TransactionDataContent _data;

    public void Initialize(TransactionDataContent data, bool addColors = true)
    {
        _data = data;
        
        icon.sprite = Database.Items.GetItemByType(ItemType.SecondaryCurrency).Icon;
        amount.color = Database.Items.GetItemByType(ItemType.SecondaryCurrency).textColor;
        
        // unlocks_at must be a date string that DateTime.Parse accepts; it throws otherwise.
        var parsedDate = DateTime.Parse(data.unlocks_at);
        
       amount.text = $"{data.amount}";
       // Pending uses blue, completed uses green and any other status uses red; with addColors
       // false the text is tinted white.
       string tintColor = addColors ? data.IsPending ? blue : data.IsCompleted ? green : red : "FFFFFF";
       string fullString = data.wallet;
       // Long wallets keep only their first and last six characters. For example, a 20-character
       // wallet becomes 6 + "...." + 6 = 16 characters.
       if (fullString.Length >= 14)
       {
           var prefix = fullString.Substring(0, 6);
           var postfix = fullString.Substring(fullString.Length - 6, 6);
           
           fullString = $"{prefix}....{postfix}";
       }
       
       fullString = GameTextUtility.GetStringInColor(fullString, tintColor);
       
       walletAdress.SetText(fullString);
       
       status.SetText(GameTextUtility.GetStringInColor(data.State, tintColor));
       date.SetText(GameTextUtility.GetStringInColor(parsedDate.ToShortDateString(), tintColor));

       // Pending shows neither icon, completed shows the positive one and any other status shows
       // the negative one.
       if (data.IsPending)
       {
           iconPositive.gameObject.SetActive(false);
           iconNegative.gameObject.SetActive(false);
       }
       else if (data.IsCompleted)
       {
           iconPositive.gameObject.SetActive(true);
           iconNegative.gameObject.SetActive(false);
       }
       else
       {
           iconNegative.gameObject.SetActive(true);
           iconPositive.gameObject.SetActive(false);
       }
    }

    public void OnInfoClick()
    {
        GameManager.PopupOpen<ControllerWithdrawalInfo>(GameManager.CommonUI.Popups.Get<ControllerProfile>(), true).Initialize(_data);
    }
}
