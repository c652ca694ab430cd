using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stake panel shown before a duel starts: the player raises or lowers a stake in the staking
/// currency, then locks it in. The room sums every player's stake into the pot shown here.
/// </summary>
public class UICombatPvpBetting : MonoBehaviour
{
    public TMP_Text stakeAmount;
    public TMP_Text totalAmount;
    public Image currencyIcon;

    public UIButton increaseButton;
    public UIButton decreaseButton;
    public UIButton lockInButton;

    /// <summary>
    /// How much one press of increase or decrease changes the stake.
    /// </summary>
    public int step = 10;

    public bool IsShown { get; private set; }

    public int Stake { get; private set; }

    private bool _wired;

    public void Initialize()
    {
        if (!_wired)
        {
            increaseButton.onClick.AddListener(Increase);
            decreaseButton.onClick.AddListener(Decrease);
            lockInButton.onClick.AddListener(LockIn);
            _wired = true;
        }

        IsShown = true;
        gameObject.SetActive(true);

        var currency = StakingCurrency;
        if (currency != null)
        {
            currencyIcon.sprite = currency.Icon;
        }

        Stake = 0;
        stakeAmount.SetText("0");
        SetTotalAmount(0);
        ToggleLockInButtonState(true);
    }

    public void Hide()
    {
        IsShown = false;
        gameObject.SetActive(false);
    }

    public void ToggleLockInButtonState(bool isInteractable)
    {
        lockInButton.SetInteractionState(isInteractable);
        increaseButton.SetInteractionState(isInteractable);
        decreaseButton.SetInteractionState(isInteractable);
    }

    public void SetTotalAmount(int total)
    {
        totalAmount.SetText(total.ToString());
    }

    public void Increase()
    {
        SetStake(Stake + step);
    }

    public void Decrease()
    {
        SetStake(Stake - step);
    }

    public void LockIn()
    {
        GameManager.Connection.Battle.LockInStake();
        ToggleLockInButtonState(false);
    }

    private ItemData StakingCurrency => Database.Items.GetItemById(Database.Config.config.PVP_STAKING_CURRENCY.ToString());

    /// <summary>
    /// The stake stays between 0 and the player's balance of the staking currency.
    /// </summary>
    private void SetStake(int amount)
    {
        var currency = StakingCurrency;
        int balance = currency != null ? GameManager.Data.profile.GetCurrecy(currency.itemType) : 0;
        int stake = Mathf.Clamp(amount, 0, Mathf.Max(0, balance));

        if (stake == Stake)
        {
            return;
        }

        Stake = stake;
        stakeAmount.SetText(stake.ToString());
        GameManager.Connection.Battle.StakeAmount(stake);
    }
}
