/*
 * Shows one participant in a combat room. Initialize stores the user data, clears the title and
 * avatar, and requests the profile asynchronously; OnGetProfile later fills in the avatar and
 * username. If CombatManager holds a schema for the player, Initialize subscribes to its changes,
 * and every change calls RefreshBetting. That method shows stake amounts and ready state before
 * bets are locked in, and the time bank after. The subscription is removed when the item is
 * initialized again or destroyed.
 */
using Colyseus.Schema;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static ZeeverseContracts;
/// <summary>
// Purpose:  Represents an User Element in a Combat Room
/// </summary>

public class UICombatUser : MonoBehaviour
{
    UserGameData _gameData;
    Player _schema;

    public AvatarAsyncLoader avatar;
    public TMP_Text title;
    public string Id { get; private set; }
    public EmojiVisualizer emojiVisualizer;
    public TMP_Text timeBank;
    public TMP_Text autoplay;
    public TMP_Text disconnected;

    public GameObject StakingContainer;
    public Image stakingCurrency;
    public Image stakingCurrencyBg;
    public TMP_Text stakingAmount;
    public HorizontalLayoutGroup stakingGroup;
    public GameObject readyContainer;

    public GameObject timeBankParent;

    public void Initialize(UserGameData gameData)
    {
        // The handler is detached from the previous player's schema before being replaced, so
        // re-initializing does not leave updates for the old player flowing into this item.
        if (_schema != null) _schema.OnChange -= CombatServerOnOnChange;
        _gameData = gameData;
        Id = gameData.Id;
        // The title and avatar are reset so a previous user's details are not shown while the
        // profile request is in flight.
        title.SetText("");
        avatar.SetDefaultAvatar();

        GameManager.Connection.GetProfile(gameData.Metadata.id, OnGetProfile);
        // A player without a schema gets no change subscription; RefreshBetting then just hides
        // the autoplay and disconnected labels.
        if (CombatManager.Instance.PlayerSchemas.ContainsKey(gameData.Id))
        {
            _schema = CombatManager.Instance.PlayerSchemas[gameData.Id];
            _schema.OnChange += CombatServerOnOnChange;
        }
        RefreshBetting();

        // The staking container is turned on only outside dungeons and only for users other than
        // the context user; it is not turned off here.
        if (CombatManager.Instance.IsDungeon == false)
        {
            if (CombatManager.GetContextUser().Id != Id)
            {
                StakingContainer.gameObject.SetActive(true);
            }
        }

        // The staking icon and background come from the configured PvP staking currency item.
        ItemData stakingCurrencyItemData = Database.Items.GetItemById(Database.Config.config.PVP_STAKING_CURRENCY.ToString());
        stakingCurrency.sprite = stakingCurrencyItemData.Icon;
        stakingCurrencyBg.color = stakingCurrencyItemData.backgroundColor;
    }

    private void OnDestroy()
    {
        if (_schema != null) _schema.OnChange -= CombatServerOnOnChange;
    }

    public void HideStakingContainer()
    {
        StakingContainer.gameObject.SetActive(false);
        readyContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Every schema change triggers a full refresh, whatever fields changed.
    /// </summary>
    private void CombatServerOnOnChange(System.Collections.Generic.List<DataChange> changes)
    {
        RefreshBetting();
    }

    public void RefreshBetting()
    {
        if (CombatManager.Instance.PlayerSchemas.ContainsKey(_gameData.Id))
        {
            var user = CombatManager.Instance.PlayerSchemas[_gameData.Id];

            // If the room, its current connection or its state is not available yet, nothing is
            // updated.
            if (CombatManager.Instance.Room != null && CombatManager.Instance.Room.Current != null && CombatManager.Instance.Room.Current.State != null)
            {
                //after lock in, show time bank
                if (CombatManager.Instance.Room.Current.State.betsLockedIn)
                {
                    TMProExtensions.SetText(timeBank, user.timeBank);

                    autoplay.gameObject.SetActive(user.autoBattle);
                    disconnected.gameObject.SetActive(!user.connected);

                    timeBankParent.gameObject.SetActive(true);
                }
                //before lock in, show staking amounts
                else
                {
                    TMProExtensions.SetText(stakingAmount, user.stakeAmount);
                    readyContainer.SetActive(user.stakeReady);

                    autoplay.gameObject.SetActive(user.autoBattle);
                    disconnected.gameObject.SetActive(!user.connected);

                    timeBankParent.gameObject.SetActive(false);
                    // The layout is rebuilt at once so the staking group resizes to the new amount
                    // text in the same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(stakingGroup.GetComponent<RectTransform>());
                }
            }
        }
        else
        {
            autoplay.gameObject.SetActive(false);
            disconnected.gameObject.SetActive(false);
        }
    }
  
    private void OnGetProfile(ZeeverseAPIResponse api)
    {
        // On a failed request the default avatar and empty title remain.
        if (api.Success)
        {
            ProfileContract profileContract = JsonUtility.FromJson<ProfileContract>(api.text);
            avatar.Load(profileContract.item.avatar, AvatarAsyncLoader.AvatarSize.Big);
            title.SetText(profileContract.item.username);
        }
    }
}
