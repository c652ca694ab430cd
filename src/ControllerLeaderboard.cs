/*
 * Shows the top earners leaderboard. It fetches the list from the API once and reuses the cached
 * response on later opens. Cached results expire after 60 seconds and are also dropped on game
 * restart, through the same reset routine. DidRequest blocks a second request while one is
 * pending. The response handler ranks the entries, finds or builds the local player's row, and
 * pushes both to the view together with the stored scroll position.
 */
using Newtonsoft.Json;
using static ZeeverseContracts;
using UnityEngine;
using TMPro;
using Image = UnityEngine.UI.Image;
using UnityEngine.Events;

public class ControllerLeaderboard : PopupController
{
    private long lastResultsTimestamp = -1;
    public LeaderboardResponse Data;
    LeaderboardListItemModel localUser;

    /// <summary>
    /// Scroll position handed to the view with the data. It is 1 on first open and again after each
    /// close.
    /// </summary>
    private double _lastPosition = 1;

    public bool HasResults = false;

    public ViewLeaderboard View => view as ViewLeaderboard;
    public bool DidRequest = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        GameManager.GameRestarted += GameRestarted;
    }

    /// <summary>
    /// Clears every cached field, so the next open sends a fresh request.
    /// </summary>
    private void GameRestarted()
    {
        lastResultsTimestamp = -1;
        DidRequest = false;
        HasResults = false;
        Data = null;
        localUser = null;
    }


    public double GetScrollPosition()
    {
        return View.listAdapter.GetNormalizedPosition();
    }
    public void SetScrollPosition(double pos)
    {
        _lastPosition = pos;
    }

    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);

        //Results older than 60 seconds are invalidated and requested again
        if (HasResults && lastResultsTimestamp > 0 && TimeUtility.SecondsBetween(lastResultsTimestamp) > 60)
        {
            GameRestarted();
        }

        if (!HasResults)
        {
            View.Initialize();
            // With a request already pending, only the loader is hidden, and the pending response
            // fills the view when it arrives.
            if (!DidRequest)
            {
                View.ToggleLoader(true);

                ZeeverseApi.Get("top/earners", null, OnReceivedLeaderboard);
                DidRequest = true;
            }
            else
            {
                if (View != null)
                {
                    View.ToggleLoader(false);
                }
            }
        }
        else
        {
          
            View.ToggleLoader (false);


            View.Initialize();
            // Cached data reaches the view 0.1 seconds after Initialize rather than in the same
            // call.
            LeanTween.delayedCall(0.1f, () =>
            {
                View.OnDataReceived(Data, localUser, _lastPosition);
            });
        }
    }

    public override void OnClose()
    {
        base.OnClose();
        _lastPosition = 1;
    }

    private void OnReceivedLeaderboard(ZeeverseAPIResponse obj)
    {
        // Cleared first so that any outcome, including failure, allows a new request on the next
        // open.
        DidRequest = false;

        if (View != null)
        {
            View.ToggleLoader(false);
        }

        if (obj.Success)
        {
            lastResultsTimestamp = TimeUtility.GetCurrentTimestamp();
            // Parsed with Unity's JsonUtility, not Newtonsoft.
            Data = JsonUtility.FromJson<LeaderboardResponse>(obj.text);

            if (Data != null && Data.list != null)
            {
                // Ranks follow list order starting at 1, and each score gets the
                // whitespace-grouped number format. The entry whose id matches the profile becomes
                // the local user row.
                for (int i = 0; i < Data.list.Count; i++)
                {
                    var entry = Data.list[i];
                    entry.localRank = i + 1;
                    entry.localScore = GameTextUtility.ToNumberWithWhiteSpaces(entry.earnings);

                    if (entry.id == GameManager.Data.profile.id)
                        localUser = entry;
                }

                // When the player isn't in the list, their row is built from the profile, with the
                // server-reported position as the rank.
                if (localUser == null)
                {
                    localUser = new LeaderboardListItemModel()
                    {
                        avatar = GameManager.Data.profile.avatar,
                        id = GameManager.Data.profile.id,
                        username = GameManager.Data.profile.username,
                        earnings = GameManager.Data.profile.earnings,
                        localRank = Data.position,
                        localScore = GameTextUtility.ToNumberWithWhiteSpaces(GameManager.Data.profile.earnings),

                    };
                    localUser.localRank = Data.position;
                }


                if (View != null)
                {
                    View.OnDataReceived(Data, localUser, _lastPosition);
                }

                HasResults = true;
            }
            else
            {
                // A successful response without a list leaves HasResults false, so the next open
                // requests the list again.
                HasResults = false;
            }
        }
        else
        {
            HasResults = false;
            // Failures are shown to the player as an error system message.
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);
        }
    }
}
