/*
 * Account operations are sent through ZeeverseApi here: each method fills a serializable contract,
 * turns it into JSON with JsonUtility and passes a relative path and a handler to a Get, Put, Post
 * or Delete call. Connect stores a success and a failure callback and then requests "account".
 * OnProfileEvent treats that reply as the connection result: it hands the profile to GameManager
 * and analytics and sets IsConnected before calling the success callback, or logs out and reports
 * failure. Some update methods pass the caller's callback through, while others pass OnResponse,
 * which ignores the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZeeverseInstance : MonoBehaviour
{
    /// <summary>
    /// Within this class it turns true only after a successful profile load in OnProfileEvent, and
    /// false on a failed load or on Disconnect.
    /// </summary>
    public bool IsConnected { get; set; }

    /// <summary>
    /// Written by Connect and read only by OnProfileEvent, so a second Connect before the first
    /// reply replaces both callbacks and the first caller's are never called.
    /// </summary>
    private Action _CallbackSuccess;
    private Action<ZeeverseContracts.ZeeverseAPIResponse> _CallbackFail;

    public void Connect(Action OnConnectedCallback, Action<ZeeverseContracts.ZeeverseAPIResponse> OnError)
    {
        _CallbackSuccess = OnConnectedCallback;
        _CallbackFail = OnError;

        // The profile request is itself the connection test, because OnProfileEvent decides
        // IsConnected from its reply.
        ZeeverseApi.Get("account", null, OnProfileEvent);
    }

    public void Disconnect()
    {
        // Clears only the flag: no request is sent and ZeeverseApi.Logout is not called here,
        // unlike a failed profile load.
        IsConnected = false;
    }

    private void OnProfileEvent(ZeeverseContracts.ZeeverseAPIResponse resp)
    {
        string json = resp.text;
        if (resp.Success)
        {
            // GameManager gets the profile item and its id becomes the analytics custom id before
            // the success callback runs, so the callback already sees that data in place.
            ZeeverseContracts.ProfileContract profile = JsonUtility.FromJson<ZeeverseContracts.ProfileContract>(json);
            GameManager.Instance.SetData(profile.item);
            GameAnalyticsSDK.GameAnalytics.SetCustomId(profile.item.id);
            IsConnected = true;
            _CallbackSuccess();
        }
        else
        {
            // The failure callback gets a new response that carries the raw body as both text and
            // error, so its handler can read the message from either field.
            ZeeverseApi.Logout();
            IsConnected = false;
            _CallbackFail(new ZeeverseContracts.ZeeverseAPIResponse() { text = json, error = json });
        }
    }

    public void SendUpdatePrimaryProfile(int amount)
    {
        ZeeverseContracts.UpdatePrimary data = new ZeeverseContracts.UpdatePrimary()
        {
            primaryCurrency = amount
        };

        string js = JsonUtility.ToJson(data);

        // OnResponse drops the reply, so the caller is not told whether the currency change was
        // stored.
        ZeeverseApi.Put("account", null, js, OnResponse);
    }

    /// <summary>
    /// A mask avatar is set by token through its own endpoint. Any other avatar is set by name on
    /// the account. The callback gets the result.
    /// </summary>
    public void SendUpdateAvatarProfile(string token, string avatar, bool isMask, Action<ZeeverseContracts.ZeeverseAPIResponse> callback)
    {
        if (isMask)
        {
            ZeeverseContracts.UpdateAvatar data = new ZeeverseContracts.UpdateAvatar()
            {
                tokenId = token
            };

            string js = JsonUtility.ToJson(data);
            ZeeverseApi.Post("account/avatar/mask", null, js, callback, false);
        }
        else
        {
            ZeeverseContracts.UpdateAvatar data = new ZeeverseContracts.UpdateAvatar()
            {
                avatar = avatar,
            };

            string js = JsonUtility.ToJson(data);
            ZeeverseApi.Put("account", null, js, callback);
        }
    }

    /// <summary>
    /// The account string goes into the path unchanged, so "abc" requests users/abc, and the whole
    /// list of handlers goes to the Get overload that takes a list.
    /// </summary>
    public void GetProfile(string account, List<Action<ZeeverseContracts.ZeeverseAPIResponse>> response)
    {
        ZeeverseApi.Get($"users/{account}", null, response);
    }

    public void UpgradeZee(string zeeId, Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        string url = $"account/creatures/{zeeId}/upgrade";
        // The body is empty and the creature id in the path picks the target, so zeeId "42" gives
        // account/creatures/42/upgrade.
        ZeeverseApi.Put(url, null, string.Empty, response);
    }

    public void GetDailyQuests(Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        string url = $"account/quests/daily";
        ZeeverseApi.Get(url, null, response);
    }

    public void GetWithdrawals(Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        string url = $"account/withdrawals";
        ZeeverseApi.Get(url, null, response);
    }

    public void AddWithdrawal(int amount, Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        string url = $"account/withdrawals";
        // The amount is sent as given with no range check here, so zero or negative values reach
        // the server.
        var ctr = new ZeeverseContracts.AddWithdrawalContract() { amount = amount };
        string data = JsonUtility.ToJson(ctr);
        ZeeverseApi.Post(url, null, data, response, false);
    }

    public void RemoveWithdrawal(string withdrawalId, Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        string url = $"account/withdrawals/{withdrawalId}";
        // The id in the path alone picks the withdrawal, and no body is sent.
        ZeeverseApi.Delete(url, null, response, false);
    }

    public void SendUpdateSecondaryProfile(int amount)
    {
        ZeeverseContracts.UpdateSecondary data = new ZeeverseContracts.UpdateSecondary()
        {
            secondaryCurrency = amount
        };

        string js = JsonUtility.ToJson(data);
        ZeeverseApi.Put("account", null, js, OnResponse);
    }

    public void UseEnergy(Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        // The amount comes from the ENERGY_PER_DUNGEON config value at call time, not from the
        // caller, so each call asks to spend one dungeon's worth.
        ZeeverseContracts.UpdateEnergy data = new ZeeverseContracts.UpdateEnergy()
        {
            amount = Database.Config.config.ENERGY_PER_DUNGEON,
        };

        string contract = JsonUtility.ToJson(data);
        ZeeverseApi.Put("account/energy/use", null, contract, response);
    }

    /// <summary>
    /// A shared handler for updates whose result nobody reads, so success and failure end here
    /// alike.
    /// </summary>
    private void OnResponse(ZeeverseContracts.ZeeverseAPIResponse response)
    {
    }

    public void ChangeUsername(string username)
    {
        ZeeverseContracts.UpdateName request = new ZeeverseContracts.UpdateName()
        {
            username = username
        };

        string js = JsonUtility.ToJson(request);

        // Currency, avatar and username changes all PUT to "account", and each one sends only its
        // own contract.
        ZeeverseApi.Put("account", null, js, OnResponse);
    }

    public void ChangeActiveCreature(string creatureId)
    {
        ZeeverseContracts.ZeeverseUpdateLobbyCreatureId updateActive = new ZeeverseContracts.ZeeverseUpdateLobbyCreatureId()
        {
            id = creatureId
        };

        string js = JsonUtility.ToJson(updateActive);

        ZeeverseApi.Put("account/creatures/active", null, js, OnResponse);
    }

    public void ChangeActiveAvatar(string avatarId)
    {
        ZeeverseContracts.ZeeverseUpdateLobbyAvatar updateActive = new ZeeverseContracts.ZeeverseUpdateLobbyAvatar()
        {
            avatar = avatarId
        };

        string js = JsonUtility.ToJson(updateActive);
        // The lobby avatar is set with a POST to its own path, while the active creature above is
        // set with a PUT.
        ZeeverseApi.Post("account/game/lobby_avatar", null, js, OnResponse, false);
    }

    /// <summary>
    /// An integer x, y, z triple, marked Serializable so JsonUtility can read and write it.
    /// </summary>
    [Serializable]
    public class PositionContract
    {
        public int x;
        public int y;
        public int z;
    }

    /// <summary>
    /// The float form of the same triple, also marked Serializable for JsonUtility.
    /// </summary>
    [Serializable]
    public class PositionContractFloats
    {
        public float x;
        public float y;
        public float z;
    }

    public void UpdateCreature(string id, int exp, int level, int evo)
    {
        // The fields are set by name, so the parameter order (exp, level, evo) only matters at the
        // call site.
        ZeeverseContracts.UpdateCreature data = new ZeeverseContracts.UpdateCreature()
        {
            id = id,
            evolution = evo,
            experience = exp,
            level = level
        };

        string js = JsonUtility.ToJson(data);
        ZeeverseApi.Put("account/creature", null, js, OnResponse);
    }

    public void GetEnergy(Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        ZeeverseApi.Get("account/energy", null, response);
    }
}
