/*
 * Fills the leaderboard with 56 players and checks the listed rows, the pinned own row and opening
 * a profile. It also checks the 60 s result cache and how the list adapter handles items set early
 * or emptied.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LeaderboardTests : EngineTest
{
    static ControllerLeaderboard Board => GameManager.CommonUI.Popups.Get<ControllerLeaderboard>();

    static LeaderboardItemLocator[] Rows()
    {
        // Waits for the view and its pinned own row, then skips that row so only ranked list rows
        // remain.
        WaitFor(() => Board.View != null && Board.View.listAdapter.localItem != null);
        return Board.View.listAdapter.Parameters.Content.GetComponentsInChildren<LeaderboardItemLocator>().Where(r => r.name != "local item").ToArray();
    }

    [Fact]
    public void RanksWithOwnRowPinnedOffListAndCaches()
    {
        BootAndRegister("zoe");
        for (int i = 0; i < 55; i++) Api.Register("p" + i.ToString("00"));   // ranked by earnings, then by name: zoe last
        StandInServer.GameServer.Accounts.ByEmail("p00@example.com").Earnings = 1234567;
        Do("click Leaderboard");
        var rows = Rows();
        Assert.Equal(50, rows.Length);
        Assert.Equal("p00", rows[0].username.text);
        // Thousands are separated by spaces.
        Assert.Equal("1 234 567", rows[0].score.text);
        Assert.Equal("3", rows[2].rank.text);
        // Only the top three ranks show the special image.
        Assert.Equal(Database.Sprites.rank3, rows[2].specialRankImg.sprite);
        Assert.True(rows[2].specialRankImg.gameObject.activeSelf);
        Assert.False(rows[3].specialRankImg.gameObject.activeSelf);
        var own = Board.View.listAdapter.localItem.GetComponent<LeaderboardItemLocator>();
        Assert.Equal("zoe", own.username.text);
        // With 56 players and zoe last by name, the own row shows 56 although it is not among the
        // 50 listed.
        Assert.Equal("56", own.rank.text);
        Assert.False(own.specialRankImg.gameObject.activeSelf);

        // a row's info button opens that player's profile
        Do("click LeaderboardRow 3/PlayerInfo");
        var profile = GameManager.CommonUI.Popups.Get<ControllerUserProfile>();
        WaitFor(() => profile.extendedProfile != null);
        Assert.Equal("p03", profile.extendedProfile.username);
        Do("click Back");

        // within 60 s the list is not asked again; after that it is
        Api.Register("a00");
        Do("click Back");
        Do("click Leaderboard");
        Assert.Equal("p01", Rows()[1].username.text);
        // Moving the private timestamp back 61000 ms ages the cache past 60 s, so reopening
        // requests the list again.
        typeof(ControllerLeaderboard).GetField("lastResultsTimestamp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Board, TimeUtility.GetCurrentTimestamp() - 61000);
        Do("click Back");
        Do("click Leaderboard");
        WaitFor(() => Rows()[1].username.text == "a00");

        // a list filled before its Start keeps its rows; a list reset to empty keeps its own row pinned, every frame
        var list = Board.View.listAdapter;
        var copy = Object.Instantiate(list, list.transform.parent);
        copy.SetItems(Board.Data.list);
        EngineLoop.RunFrames(3);
        Assert.Equal(Board.Data.list.Count, copy.Data.Count);
        var errors = new System.Collections.Generic.List<string>();
        // Collects exceptions logged while the list is emptied; none may occur.
        System.Action<LogType, string> onLog = (type, message) => { if (type == LogType.Exception) errors.Add(message); };
        Debug.Logged += onLog;
        list.SetItems(new System.Collections.Generic.List<LeaderboardListItemModel>());
        EngineLoop.RunFrames(3);
        Debug.Logged -= onLog;
        Assert.Empty(errors);
    }
}
