/*
 * Leaderboard popup that fills a list adapter with received entries and, when the local user is
 * given, adds a separate row for them built from the adapter's item prefab. OnDataReceived also
 * restores a saved scroll position, and ToggleLoader shows or hides a loading indicator.
 */
using UnityEngine;
using static ZeeverseContracts;

public class ViewLeaderboard : PopupView
{
    public LeaderboardListAdapter listAdapter;
    public GameObject loader;

    public ControllerLeaderboard Controller { get { return controller as ControllerLeaderboard; } }
    public void Initialize()
    {

    }

    public void OnDataReceived(LeaderboardResponse data, LeaderboardListItemModel localUser, double scrollPosition)
    {
        listAdapter.AddItemsAt(0, data.list);

        // The local row is instantiated under the adapter's content, stretched to fill its parent,
        // and handed to the adapter together with the user's rank.
        if (localUser != null)
        {
            var item = Instantiate(listAdapter.Parameters.ItemPrefab, listAdapter.Parameters.Content);
            item.localScale = Vector3.one;
            item.GetComponent<LeaderboardItemLocator>().Initialize(localUser, true);
            item.gameObject.SetActive(true);
            item.anchorMin = new Vector2(0, 0);
            item.anchorMax = new Vector2(1, 1);
            item.anchoredPosition = Vector2.zero;
            item.name = "local item";
            listAdapter.localItem = item;
            listAdapter.localPosition = localUser.localRank;
        }

        if (scrollPosition >= -0.5) listAdapter.SetNormalizedPosition(scrollPosition);
    }

    public void ToggleLoader(bool state)
    {
        loader.SetActive(state);
    }

    public void OnInfoPressed()
    {
        GameManager.CommonUI.GetTooltip<UIBasicInfoTooltip>().Initialize(GameManager.Localization.GetLocalizedValue("leaderboard_info")).Open();
    }
}
