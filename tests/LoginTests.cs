/*
 * Drives the boot, consent and login screens through text commands and checks the results against
 * localized strings, saved player prefs and the session tokens. BootToForm registers an account
 * over HTTP before the form is used, so each login goes to a real account. LogIn sets the remember
 * toggle to the wanted state before it submits. Restart resets the engine loop and boots again
 * against the same server url, which is how remembered sessions and stale tokens are exercised.
 */
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoginTests : EngineTest
{
    /// <summary>
    /// Expected error texts come from the same localization lookup the game uses, so the assertions
    /// hold for whatever language is loaded.
    /// </summary>
    static string L(string key, params object[] args) => GameManager.Localization.GetLocalizedValue(key, args);
    static string Text(string name) => GameObject.Find(name).GetComponent<TMPro.TMP_Text>().text;

    /// <summary>Boots, makes an account on the server as another client would, accepts consent: the login form shows.</summary>
    string BootToForm(string name)
    {
        var url = Boot();
        // Registration goes straight to the server's account endpoint, and Result blocks until it
        // answers; EnsureSuccessStatusCode makes a refused registration fail the test at once.
        new HttpClient().PostAsync(url + "api/account/register", new StringContent("{\"email\":\"" + name + "@example.com\",\"password\":\"secret123\",\"username\":\"" + name + "\"}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        WaitFor(() => Shown("Accept"));
        Do("click Accept");
        WaitFor(() => Shown("LoginButton"));
        return url;
    }

    void LogIn(string name, string password, bool remember)
    {
        Do("type Email " + name + "@example.com");
        Do("type Password " + password);
        // RememberMe is a toggle, so it is clicked only when its State differs from the wanted
        // value; clicking every time would flip a setting that was already right.
        if (UILoading.Instance.ZeeverLogin.RememberMe.State != remember) Do("click RememberMe");
        Do("click LoginButton");
    }

    /// <summary>
    /// Empty when no access token was persisted, which is how the tests tell remember-me off from
    /// on.
    /// </summary>
    static string SavedToken => PlayerPrefs.GetString(ZeeverseApi.ZEE_ACCESS_TOKEN_KEY, "");

    void Restart(string url)
    {
        EngineLoop.Reset();
        Boot(url);
    }

    [Fact]
    public void FormChecksWrongPasswordThenLogin()
    {
        BootToForm("bob");
        Do("click RegisterTabButton");
        WaitFor(() => Shown("registerEmail"));
        // Each case submits the whole form and waits until the global error shows exactly the
        // expected text. Every case breaks one field, and the last one gets the server's
        // duplicate-email reply for the account made in BootToForm.
        void Register(string email, string pass, string repeat, string user, string error)
        {
            Do("type registerEmail " + email); Do("type registerPassword " + pass);
            Do("type registerRepeatPassword " + repeat); Do("type registerUsername " + user);
            Do("click RegisterButton");
            WaitFor(() => Text("registerErrorGlobal") == error);
        }
        Register("x", "secret123", "secret123", "bob", L("invalid_email_address"));
        Register("b@example.com", "short", "short", "bob", L("password_too_short", 8));
        Register("b@example.com", "secret123", "secret124", "bob", L("passwords_does_not_match"));
        Register("b@example.com", "secret123", "secret123", "bo", L("username_too_short", 3));
        Register("bob@example.com", "secret123", "secret123", "bob2", "This email is already registered");

        Do("click LoginTabButton");
        WaitFor(() => Shown("LoginButton"));
        // The email field gets only whitespace, and the empty-field error is expected on
        // errorEmail.
        Do("type Email  ");
        Do("click LoginButton");
        Assert.Equal(L("field_is_empty"), Text("errorEmail"));
        Do("type Email bob@example.com");
        Do("click LoginButton");
        Assert.Equal(L("field_is_empty"), Text("errorPassword"));
        LogIn("bob", "wrongpass", false);
        WaitFor(() => Text("errorGlobal") == L("error_wrong_credentials"));
        var profile = GameManager.Instance.connectionProfile;
        var api = profile.mainUrlStage;
        profile.mainUrlStage = profile.mainUrlProd = "http://127.0.0.1:1/api/";   // the server out of reach: the form comes back
        LogIn("bob", "secret123", false);
        WaitFor(() => Text("errorGlobal") == L("error_bad_response") && Shown("LoginButton"));
        // The real urls are put back before the next attempt, so the final login reaches the
        // server.
        profile.mainUrlStage = profile.mainUrlProd = api;
        LogIn("bob", "secret123", false);
        WaitForLobby();
        // remember-me off: the tokens live in memory only
        Assert.Equal("", SavedToken);
        Assert.NotEmpty(ZeeverseApi.SessionAccessToken);
    }

    [Fact]
    public void RememberedSessionLogsInOnRestartUntilRefused()
    {
        var url = BootToForm("carol");
        LogIn("carol", "secret123", true);
        WaitForLobby();
        Assert.NotEmpty(SavedToken);

        Restart(url);
        bool formShown = false;
        // formShown stays true once the form has been seen even briefly, so the test fails if the
        // remembered session logs in only after showing the form; 60 seconds is the wait limit.
        WaitFor(() => (formShown |= Shown("LoginButton")) || UIMain.Instance != null && GameManager.LobbyRoomManager.ContextUserHasJoined, 60f);
        Assert.False(formShown);
        Assert.False(Shown("Accept"));

        // The server will not accept this refresh token, so after the next boot both the saved and
        // the in-memory tokens must be cleared and the form shown.
        PlayerPrefs.SetString(ZeeverseApi.ZEE_REFRESH_TOKEN_KEY, "stale");
        Restart(url);
        WaitFor(() => Shown("LoginButton"));
        Assert.Equal("", SavedToken);
        Assert.Equal("", ZeeverseApi.SessionRefreshToken);

        // Sign-up with Enter pressed twice: one request; the logged-in callback sees this login's token.
        var login = UILoading.Instance.ZeeverLogin;
        string seen = null;
        login.TryLoginUsingSessionToken(() => seen = ZeeverseApi.SessionAccessToken);
        Do("click RegisterTabButton");
        WaitFor(() => Shown("registerEmail"));
        Do("type registerEmail erin@example.com"); Do("type registerUsername erin");
        Do("type registerPassword secret123"); Do("type registerRepeatPassword secret123");
        // The callback set above must see this sign-up's token, and no error from a second request
        // may appear within the next five seconds.
        Do("key Enter"); Do("key Enter");
        WaitFor(() => seen != null);
        Assert.NotEmpty(seen);
        Assert.Equal(ZeeverseApi.SessionAccessToken, seen);
        EngineLoop.RunUntil(() => login.registerErrorGlobal.text != "", 5f);
        Assert.Equal("", login.registerErrorGlobal.text);

        // A timestamp 5000 before now should give a passed time between 5000 and 6000.
        var lastLogin = TimeUtility.GetCurrentTimestamp() - 5000;
        Assert.InRange(TimeUtility.TimePassedSinceLastLogin(lastLogin), 5000f, 6000f);
    }

    [Fact]
    public void LogoutFromSettingsShowsTheForm()
    {
        BootToForm("dave");
        LogIn("dave", "secret123", true);
        WaitForLobby();
        Do("click Settings");
        WaitFor(() => Shown("Logout"));
        Do("click Logout");
        WaitFor(() => Shown("LoginButton"));
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        Assert.Equal("", SavedToken);
        Assert.True(string.IsNullOrEmpty(ZeeverseApi.SessionAccessToken));

        LogIn("dave", "secret123", false);
        WaitForLobby();
        Assert.Equal("dave", UIMain.Instance.username.text);
    }
}
