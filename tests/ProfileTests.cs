/*
 * Exercises the profile, settings and other-player popups against the test server. It covers
 * avatar and mask choice with rollback on refusal, a username change reaching the HUD, lobby and
 * account, withdrawal checks, creation and cancelling, and cached profiles of other players.
 * Account reads the signed-in user's record straight from the API with the session access token,
 * so server-side effects are checked apart from what the UI shows. Most checks poll with WaitFor
 * because saves and server replies arrive over later frames.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class ProfileTests : EngineTest
{
    static JToken Account() => Api.Call("GET", "account", null, ZeeverseApi.SessionAccessToken)["item"];
    static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

    [Fact]
    public void AvatarChosenAndRefusedOneRolledBack()
    {
        BootAndRegister("amy");
        Do("click Settings");   // out and in again before the profile ever opened
        WaitFor(() => Shown("Logout"));
        Do("click Logout");
        LogInOnForm("amy");
        // The mask is granted on the server after login, so it can only appear in the list fetched
        // when the profile opens.
        StandInServer.GameServer.Accounts.GiveMask("amy@example.com");
        // masks cached by an earlier session: one was given away since
        FileSaveManager.SaveSettings("{\"userId\":\"" + GameManager.Data.profile.id + "\",\"items\":[{\"id\":\"gone\",\"tokenId\":7,\"image\":\"http://x/gone.png\"}]}", "Masks");
        Do("click Profile");
        Do("click ToggleViews");
        WaitFor(() => Shown("Avatar/mask_1001") && Shown("Avatar/3"));   // the owned mask and the avatars
        // The cached entry still gets a row next to the fetched ones.
        var gone = GameObject.Find("Avatar/gone").GetComponent<UIProfileViewAvatarItem>().avatarLoader;
        WaitFor(() => gone.error.activeSelf);   // its picture failed to load
        // Loading a sprite directly must hide the error marker that the failed download set.
        gone.Load(Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));   // a ready picture
        Assert.False(gone.error.activeSelf);
        // Both the avatar list and the fetched mask are written back to their settings caches.
        Assert.Contains("avatar/3.png", FileSaveManager.LoadSettings("Avatars"));
        Assert.Contains("mask_1001", FileSaveManager.LoadSettings("Masks"));

        Do("click Avatar/3");
        var chosen = GameManager.Data.profile.avatar;
        Assert.EndsWith("avatar/3.png", chosen);
        WaitFor(() => (string)Account()["avatar"] == chosen);

        // The unowned mask is applied locally at once and undone when the server refuses it, so
        // the profile returns to the earlier choice.
        Do("click Avatar/gone");
        Assert.Equal("http://x/gone.png", GameManager.Data.profile.avatar);
        WaitFor(() => GameManager.Data.profile.avatar == chosen);   // the server refused: rolled back

        Do("click worldAvatarToggle");
        Assert.Equal("meebit", GameManager.Data.profile.lobbyAvatar);
        WaitFor(() => (string)Account()["lobbyAvatar"] == "meebit");
    }

    [Fact]
    public void UsernameChangedInHudLobbyAndProfile()
    {
        BootAndRegister("amy");
        Do("click Settings");
        var settings = GameManager.CommonUI.Popups.Get<ControllerSettings>().view as ViewSettings;
        // The change button stays disabled below five characters and for a name equal to the
        // current one; the trailing space shows that the comparison ignores it.
        Do("type textNameEnter abcd");   // under 5 characters
        Assert.False(settings.changeUsernameButton.IsInteractable);
        Do("type textNameEnter amelia");
        Do("click changeUsernameButton");
        settings.textNameEnter.text = "amelia ";   // the same name again
        Assert.False(settings.changeUsernameButton.IsInteractable);
        Do("click Back");
        Do("click Profile");
        Assert.Equal("amelia", (GameManager.CommonUI.Popups.Get<ControllerProfile>().view as ViewProfile).UsernameButton.Title.text);
        Assert.Equal("amelia", Text("username"));
        Do("type tmpInputField 60");
        Do("click Withdraw");   // no mask: refused before any frame, so not by a reply
        Assert.Contains(GameManager.CommonUI.SystemMessages.tempMessages, m => m.message == "Only mask owners can withdraw");
        var id = GameManager.Data.profile.id;
        // The rename must reach both the account record and this player's entry in the lobby room
        // state.
        WaitFor(() => (string)Account()["username"] == "amelia"
            && GameManager.Connection.Lobby.Current.State.players.items.Values.Single(p => p.id == id).username == "amelia");
    }

    [Fact]
    public void WithdrawalRefusedMadeAndCancelled()
    {
        Boot();
        Api.Register("wes");
        StandInServer.GameServer.Accounts.GiveMask("wes@example.com");
        LogIn("wes");
        // an earlier one, declined by the service
        StandInServer.GameServer.Accounts.ByEmail("wes@example.com").Withdrawals.Add(new StandInServer.WithdrawalRow
            { id = "w1", amount = 70, wallet = "0x12", status = "declined", created_at = "2025-01-01T00:00:00Z", unlocks_at = "2025-01-02T00:00:00Z" });
        Do("click Profile");
        var list = (GameManager.CommonUI.Popups.Get<ControllerProfile>().view as ViewProfile).transactionList;
        WaitFor(() => list.GetItemsCount() == 1);
        var declined = list.GetItemViewsHolder(0).references;
        Assert.Contains(TransactionReferenceScript.red, declined.status.text);
        Assert.True(declined.iconNegative.gameObject.activeSelf);

        // Amounts that are too small and too large are both refused; the two messages are read
        // from the screen after two frames.
        Do("type tmpInputField 10");
        Do("click Withdraw");
        Do("type tmpInputField 5000");
        Do("click Withdraw");
        EngineLoop.RunFrames(2);
        var screen = Do("screen");
        Assert.Contains("You can't withdraw less than 50", screen);
        Assert.Contains("Not enough Tokens", screen);

        Do("type tmpInputField 60");
        Do("click Withdraw");
        WaitFor(() => list.GetItemsCount() == 2);
        Do("click \"Withdrawal 1\"");   // the older one
        Assert.Equal("70", GameManager.CommonUI.Popups.Get<ControllerWithdrawalInfo>().View.amount.text);
        // The balance shown is 200 minus the pending 60, giving 140; cancelling that withdrawal
        // brings it back to 200, while the declined 70 never counts.
        Assert.Equal("140", Text("TemporaryCurrencyAmount"));
        // The newest withdrawal is at index 0, with the amount just requested and a blue pending
        // status.
        var row = list.GetItemViewsHolder(0).references;
        Assert.Equal("60", row.amount.text);
        Assert.Contains(TransactionReferenceScript.blue, row.status.text);   // pending

        Api.Click(row);
        Do("click removeBtn");
        WaitFor(() => list.GetItemsCount() == 1);
        Assert.Equal("200", Text("TemporaryCurrencyAmount"));
        Assert.Single(Api.Call("GET", "account/withdrawals", null, ZeeverseApi.SessionAccessToken)["data"]);
    }

    [Fact]
    public void OtherPlayersProfileFromCache()
    {
        BootAndRegister("amy");
        var ben = Api.Register("ben");
        var popup = GameManager.PopupOpen<ControllerUserProfile>();
        popup.Initialize((string)ben["id"]);
        WaitFor(() => popup.extendedProfile != null);
        Assert.Contains("usernameFull: ben", Do("screen"));
        Assert.Equal(popup.team[0].Name, Text("creatureName"));
        Assert.True(popup.UserProfileView.stats.gameObject.activeSelf);
        Assert.False(popup.UserProfileView.CombatButton.gameObject.activeSelf);   // ben is not in the lobby
        Do("click ViewButton");
        Assert.True(GameManager.CommonUI.Popups.Get<ControllerCharacterInfo>().isOpen);
        Do("click Back");
        Do("click Back");

        // ben renames himself; the profile opened again comes from the cache
        Api.Call("PUT", "account", "{\"username\":\"benjamin\"}", (string)ben["access_token"]);
        popup = GameManager.PopupOpen<ControllerUserProfile>();
        popup.Initialize((string)ben["id"]);
        // The second open still shows the old name, because the profile fetched the first time is
        // reused instead of being requested again.
        Assert.Equal("ben", popup.extendedProfile.username);
        Assert.Contains("usernameFull: ben", Do("screen"));
    }
}
