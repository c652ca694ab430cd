/// <summary>
/// Serializable data for one leaderboard row, read by LeaderboardItemLocator.Initialize.
/// </summary>
[System.Serializable]
public class LeaderboardListItemModel
{
    public string id;
    public string username;
    public string avatar;
    public long earnings;
    public long localRank;
    public string localScore;
}
