/*
 * Drives the profile popup. Each open or refocus loads cached avatars from local settings and
 * hands the user metadata to the view. It then sends server requests for avatars, masks and
 * withdrawals, but only for those whose fetched flag is still false. Responses set the flags and
 * cache avatars and masks to disk. The withdrawal list stays in memory, so a later open redraws it
 * without a new request. CashOut checks the typed amount before asking for a withdrawal, and a
 * game restart clears the flags and held data so the next open fetches again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static ZeeverseContracts;

public class ControllerProfile : PopupController
{
    /// <summary>
    /// Last metadata passed to Initialize. OnFocus reuses it, so a focus before any open does
    /// nothing.
    /// </summary>
    private UserMetadata _meta;

    public ViewProfile View { get { return view as ViewProfile; } }

    /// <summary>
    /// These three flags gate the requests in Initialize. Avatars and masks are marked fetched only
    /// on success, withdrawals on any answer.
    /// </summary>
    public bool AvatarsFetched { get; set; }
    public bool MasksFetched { get; set; }
    public bool WithdrawalsFetched { get; set; }

    /// <summary>
    /// In-memory withdrawal history, null until the first successful fetch or withdrawal. It
    /// outlives closing the popup and is reset only by GameRestarted.
    /// </summary>
    private List<TransactionDataContent> withdrawals;

    /// <summary>
    /// Filled from the disk cache first, then replaced by the server list when it arrives.
    /// </summary>
    public ViewProfile.AvatarContainer AvailableAvatars;

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void GameRestarted()
    {
        base.GameRestarted();
        // Clearing the flags makes every request run again on the next Initialize.
        WithdrawalsFetched = false;
        AvatarsFetched = false;
        this.MasksFetched = false;
        this.AvailableAvatars = null;
        this.withdrawals = null;
    }

    public void RemoveWithdrawal(string id)
    {
        // Removes every entry with a matching id, then redraws the list from what remains. The
        // history must already be non-null here.
        withdrawals.RemoveAll((TransactionDataContent find) =>
        {
            return find.id == id;
        });

        View.transactionList.SetItems(withdrawals);
    }

    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);
        Initialize(GameManager.Data.UserMeta);
    }

    public void Initialize(UserMetadata meta)
    {
        this._meta = meta;
        // Reads the list saved by CacheAvatars; when nothing is saved, AvailableAvatars keeps its
        // current value.
        GetCachedAvatars();

        (view as ViewProfile).Initialize(meta);

        if (!AvatarsFetched)
        {
            ZeeverseApi.Get("game/avatars", null, OnAvatarsResponse);
        }
        if (!MasksFetched)
        {
            ZeeverseApi.Get("account/assets/masks", null, OnMasksFetched);
        }

        if (!WithdrawalsFetched)
        {
            View.HideInfoContainer();
            View.loader.SetActive(true);
            // The loader stays visible until OnReceivedWithdrawals answers.
            GameManager.Connection.Zeeverse.GetWithdrawals(OnReceivedWithdrawals);
        }
        else
        {
            View.loader.SetActive(false);
            // Already fetched, so the list is redrawn from memory. A null list (nothing loaded)
            // and an empty one both show the empty-history message.
            if (withdrawals == null || withdrawals.Count == 0)
            {
                this.View.ShowInfoContainer("history_is_empty");
            }
            else
            {
                View.HideInfoContainer();
            }

            if (withdrawals != null)
            {
                // The list is filled after a 0.1 s LeanTween delay, and the callback reads View at
                // that later moment.
                LeanTween.delayedCall(0.1f, () =>
                {
                    View.transactionList.SetItems(withdrawals);
                });
            }            
        }
    }

    void OnReceivedWithdrawals(ZeeverseAPIResponse obj)
    {
        // Set before the success check, so a failed fetch is not retried on later opens until a
        // game restart.
        WithdrawalsFetched = true;
        if (obj.Success)
        {
            if (withdrawals == null)
                withdrawals = new List<TransactionDataContent>();
            var data = JsonUtility.FromJson<TransactionDataContentItems>(obj.text);
            // Appends instead of replacing, so held entries accumulate. The view is given only
            // this response's items.
            withdrawals.AddRange(data.data);
            if (View != null)
            {
                View.transactionList.SetItems(data.data);
            }

            // Any item hides the info container, e.g. 3 items. An empty list shows the
            // empty-history message; the loader is hidden either way.
            if (data.data.Count > 0)
            {
                if (View != null)
                {
                    View.HideInfoContainer();
                    View.loader.SetActive(false);
                }
            }
            else
            {
                if (View != null)
                {
                    View.ShowInfoContainer("history_is_empty");
                    View.loader.SetActive(false);
                }
            }
        }
        else
        {
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);            
            View.loader.SetActive(false);

        }
    }

    /// <summary>
    /// Checks run in order: mask ownership, integer parse, configured minimum, non-positive amount,
    /// then the staking-currency balance. The first failing check posts its message and stops, e.g.
    /// with a minimum of 10, entering 5 stops at the minimum check. Only when every check passes is
    /// the withdrawal requested, answered by OnWithdrawalAdded.
    /// </summary>
    public void CashOut()
    {
        if (!GameManager.Data.profile.haveMask)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("only_mask_owners_can_withdrawal"), SystemMessages.MessageType.error);
            return;
        }
        // Text that is not a number, or that lies outside the int range, falls through to the
        // bad_value message.
        if (int.TryParse(View.tmpInputField.text, out int amount))
        {
            ItemData PvpStakingCurrency = Database.Items.GetItemById(Database.Config.config.PVP_STAKING_CURRENCY);
            if (amount < SessionData.gameSettings.WITHDRAW_MINIMUM)
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("cant_withdraw_less_than", SessionData.gameSettings.WITHDRAW_MINIMUM), SystemMessages.MessageType.info);                
                return;
            }
            else if (amount <= 0)
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("cant_withdrawal_zero"), SystemMessages.MessageType.error);                
                return;
            }
            else if (amount > GameManager.Data.profile.GetCurrecy(PvpStakingCurrency.itemType))
            {
                GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("not_enough") + " " + PvpStakingCurrency.GetName(), SystemMessages.MessageType.error);                
                return;
            }
            else
            {
                GameManager.Connection.Zeeverse.AddWithdrawal(amount, OnWithdrawalAdded);
            }
        }
        else
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("bad_value"), SystemMessages.MessageType.error);            
        }
    }

    void OnWithdrawalAdded(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            // The reply is the new transaction. Its amount is deducted from local currency, it is
            // appended to the history, and it is inserted at the top of the visible list.
            var item = JsonUtility.FromJson<TransactionDataContent>(obj.text);
            if (withdrawals == null)
                withdrawals = new List<TransactionDataContent>();
            GameManager.Data.SpendCurrency(item.amount, ItemType.TemporaryCurrency, "withdrawal", "unknown");
            withdrawals.Add(item);
            View.transactionList.AddItemsAt(0, new List<TransactionDataContent>() { item });
            View.HideInfoContainer();            
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("withdrawal_requested"), SystemMessages.MessageType.info);            
        }
        else
        {
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);            
        }
    }

    /// <summary>
    /// MasksFetched is set only on success, so a failure retries on the next Initialize. An empty
    /// mask list is neither cached nor shown.
    /// </summary>
    void OnMasksFetched(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            MasksFetched = true;
            var container = JsonUtility.FromJson<ViewProfile.AvatarContainer>(obj.text);
            if (container.items.Count > 0)
            {
                // The current profile id is stamped on the container before it is serialized into
                // the Masks cache.
                container.userId = GameManager.Data.profile.id;
                string json = JsonUtility.ToJson(container);

                CacheMasks(json);

                if (view != null)
                {
                    ((view as ViewProfile)).ParseAvatars(container, true);
                }
            }
        }        
    }

    void CacheMasks(string json)
    {
        FileSaveManager.SaveSettings(json, "Masks");
    }

    //Method for the avatars
    void OnAvatarsResponse(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            AvatarsFetched = true;
            // The raw response text is cached unchanged, so the Avatars cache holds the same JSON
            // that GetCachedAvatars later deserializes.
            AvailableAvatars = JsonUtility.FromJson<ViewProfile.AvatarContainer>(obj.text);
            CacheAvatars(obj.text);

            if (view != null)
            {
                (view as ViewProfile).RefreshAvatars(AvailableAvatars);
            }
        }
    }
    void CacheAvatars(string json)
    {
        FileSaveManager.SaveSettings(json, "Avatars");
    }
    void GetCachedAvatars()
    {
        var cache = FileSaveManager.LoadSettings<ViewProfile.AvatarContainer>("Avatars");
        if (cache != null)
        {
            AvailableAvatars = cache;
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();
        // Re-runs Initialize with the stored metadata, which re-checks the fetched flags and
        // redraws the withdrawals from memory.
        if (_meta != null)
        {
            Initialize(_meta);
        }
    }
}
