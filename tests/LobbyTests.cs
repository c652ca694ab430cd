using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Colyseus;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>Lobby, chat and duel jobs: the game as alice, a raw client (REST + room) as bob.</summary>
public class LobbyTests : EngineTest
{
    string _bobId, _bobToken;
    readonly List<string> _errors = new List<string>();

    public LobbyTests() => Debug.Logged += OnLog;

    void OnLog(LogType type, string message)
    {
        if (type == LogType.Exception) _errors.Add(message);
    }

    /// <summary>A second player: registers and logs in over REST, then joins the lobby room.</summary>
    ColyseusRoom<LobbyState> JoinBob()
    {
        var http = new HttpClient { BaseAddress = new Uri(GameHost.ServerUrl + "api/") };
        Func<string, string, JObject> post = (route, body) => JObject.Parse(http.PostAsync(route,
            new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
        post("account/register", "{\"email\":\"bob@example.com\",\"password\":\"secret123\",\"username\":\"bob\"}");
        var item = post("account/login", "{\"email\":\"bob@example.com\",\"password\":\"secret123\"}")["item"];
        _bobId = (string)item["id"];
        _bobToken = (string)item["access_token"];
        var join = new ColyseusClient("ws://" + new Uri(GameHost.ServerUrl).Authority)
            .JoinOrCreate<LobbyState>("lobby", new Dictionary<string, object> { { "access_token", _bobToken } });
        WaitFor(() => join.IsCompleted);
        return join.Result;
    }

    static LobbyPlayer Player(ColyseusRoom<LobbyState> room, string id) => room.State.players.items.Values.FirstOrDefault(p => p.id == id);

    static ChatItem Named(string name) => UnityEngine.Object.FindObjectsOfType<ChatItem>().First(c => c.name == name);

    static WorldCreatureController Avatar(string id) => GameManager.LobbyRoomManager.GetUserById(id)?.controller;

    public override void Dispose()
    {
        Debug.Logged -= OnLog;
        GlobalInputManager.IsMouseMovement = true;
        base.Dispose();
    }

    static SpritesDatabase.IdToTexture Cursor(string id) => Database.Sprites.cursorTextures.GetTextureById(id);

    static void Hover(GameObject go)
    {
        var p = Camera.main.WorldToScreenPoint(go.transform.position);
        UnityEngine.InputSystem.InputSimulator.SetPointer(new Vector2(p.x, p.y));
        EngineLoop.RunFrames(3);
    }

    [Fact]
    public void TwoPlayersSeeEachOtherAndMoves()
    {
        BootAndRegister("alice");
        var bob = JoinBob();
        var aliceId = GameManager.Data.profile.id;
        WaitFor(() => Avatar(_bobId) != null && Player(bob, aliceId) != null);
        var own = Avatar(aliceId);
        Assert.True(own.IsLocalCreature);
        Assert.False(Avatar(_bobId).IsLocalCreature);
        bob.Send("CHAT_MESSAGE", "on my way");
        WaitFor(() => Screen().Contains("bob: on my way"));
        Func<Vector3> seen = () => new Vector3(Player(bob, aliceId).x, Player(bob, aliceId).y, Player(bob, aliceId).z);

        // the cart's cursor: out of reach from the spawn point, in reach from the ground's pivot
        WaitFor(() => !Shown("Cover"));
        var cart = GameObject.Find("Cart");
        Hover(cart);
        Assert.Same(Cursor("Enter").alternative, UnityEngine.Cursor.currentTexture);
        Do("click Ground");
        WaitFor(() => seen().z > 4.9f);
        Hover(cart);
        Assert.Same(Cursor("Enter").texture, UnityEngine.Cursor.currentTexture);

        // a cart ride, in and out
        ReEnableInput();
        Do("click Cart");
        WaitFor(() => Player(bob, aliceId).isInCart);
        Assert.True(own.AffectedBy is Cart);
        Do("click Cart");
        WaitFor(() => !Player(bob, aliceId).isInCart);

        // keyboard movement (the settings' keyboard choice), a walk-on plate, a teleport
        GlobalInputManager.IsMouseMovement = false;
        Do("key S");
        WaitFor(() => seen().z < 6.5f);
        GlobalInputManager.IsMouseMovement = true;
        Do("click PortalPlate");
        WaitFor(() => Screen().Contains("dungeonName: Multiplayer"));
        Do("click Back");
        Do("click TeleportA");
        WaitFor(() => Vector3.Distance(seen(), new Vector3(-6f, 1f, -8f)) < 0.5f);

        // the other player's moves (onto the plate: only alice's own avatar sets it off) and cart ride
        bob.Send("ON_MOVE", new { x = 6f, y = 0f, z = 3f });
        WaitFor(() => Vector3.Distance(Avatar(_bobId).transform.position, new Vector3(6f, 0f, 3f)) < 0.1f);
        EngineLoop.RunFrames(60);
        Assert.DoesNotContain("dungeonName", Screen());
        bob.Send("ON_ENTER_CART");
        WaitFor(() => Avatar(_bobId).AffectedBy is Cart);

        // his world avatar skin is loaded, and released when he leaves
        var skin = Database.Characters.worldAvatars[0].asset;
        bob.Send("UPDATE_LOBBY_AVATAR", "{\"lobbyAvatar\":\"" + Database.Characters.worldAvatars[0].id + "\"}");
        WaitFor(() => skin.IsDone);
        bob.Leave();
        WaitFor(() => Avatar(_bobId) == null && !skin.IsValid());

        // a lobby join refused (a stale token) with no error callback set: back to the loading screen
        ZeeverseApi.SessionAccessToken = "expired";
        new GameObject("Rejoin").AddComponent<LobbyInstance>().ReJoinLobby();
        WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading");
    }

    /// <summary>The input handler disabled and enabled again (its callbacks must neither be lost nor doubled).</summary>
    static void ReEnableInput()
    {
        var input = UnityEngine.Object.FindObjectOfType<InputHandler>();
        input.enabled = false;
        input.enabled = true;
    }

    static string Screen() => EngineConsole.Execute("screen");

    [Fact]
    public void ChatLineReachesOtherAndTranslates()
    {
        // bob speaks before alice arrives: the panel opens with the history
        Boot();
        var bob = JoinBob();
        bob.Send("CHAT_MESSAGE", "early bird");
        WaitFor(() => Shown("Accept"));
        Do("click Accept");
        WaitFor(() => Shown("RegisterTabButton"));
        Do("click RegisterTabButton");
        WaitFor(() => Shown("registerEmail"));
        foreach (var f in new[] { "registerEmail a@example.com", "registerUsername alice", "registerPassword secret123", "registerRepeatPassword secret123" }) Do("type " + f);
        Do("click RegisterButton");
        WaitForLobby();
        WaitFor(() => Screen().Contains("bob: early bird"));

        // the panel disabled and enabled again shows the history once
        var chat = UnityEngine.Object.FindObjectOfType<UIChatroom>();
        chat.gameObject.SetActive(false);
        chat.gameObject.SetActive(true);
        EngineLoop.RunFrames(10);
        Assert.Equal(1, chat.chatAdapter.Data.Count);

        ReEnableInput();
        Do("type ChatInput hello bob");
        Do("click ChatSend");
        WaitFor(() => bob.State.chat.items.Values.Any(m => m.message == "hello bob"));
        Assert.Empty(GameObject.Find("ChatInput").GetComponent<TMPro.TMP_InputField>().text);
        bob.Send("CHAT_MESSAGE", "hi alice");
        WaitFor(() => Screen().Contains("bubble: hi alice") && Screen().Contains("bob: hi alice"));

        // a click on the line translates it (the stand-in prefixes the target language), a second click shows the original
        var row = Named("ChatItem 2");
        Do("click \"ChatItem 2\"");
        WaitFor(() => row.content.GetParsedText().EndsWith("bob: [en] hi alice"));
        Do("click \"ChatItem 2\"");
        Assert.EndsWith("bob: hi alice", row.content.GetParsedText());

        // a row reused for another line while its translation is pending: the new line's own translation
        row = Named("ChatItem 1");
        Do("click \"ChatItem 1\"");
        row.Init("12:00", "carol", "second line", Color.white, false, null, null);
        EngineLoop.RunUntil(() => row.content.GetParsedText().Contains("[en]"), 5f); // time for the first reply
        Assert.EndsWith("carol: second line", row.content.GetParsedText());
        Do("click \"ChatItem 1\"");
        WaitFor(() => row.content.GetParsedText().Contains("[en]"));
        Assert.EndsWith("carol: [en] second line", row.content.GetParsedText());

        // a link in a line: a click on it opens that player's profile
        bob.Send("CHAT_MESSAGE", "<link=\"user_info:'" + _bobId + "'\">see my profile please</link>");
        WaitFor(() => Shown("ChatItem 3"));
        Do("click \"ChatItem 3/content\"");
        WaitFor(() => Shown("CombatButton"));
        Do("click Back");

        string anim = null, emoji = null;
        bob.OnMessage<LobbyRoomManager.ValueContract>("SHOW_EMOJI", v => emoji = v.value);
        Do("click Emoji");
        WaitFor(() => Shown("Emoji/wow"));
        Do("click Emoji/wow");
        WaitFor(() => emoji == "wow");
        var balloon = UnityEngine.Object.FindObjectsOfType<WorldChatRoomItem>().First(b => b.userId == GameManager.Data.profile.id);
        WaitFor(() => balloon.emojiVisualizer.emojiSprite.sprite == Database.Sprites.Emojis.GetSpriteById("wow"));
        Assert.NotNull(balloon.emojiVisualizer.emojiSprite.sprite);

        bob.OnMessage<LobbyRoomManager.ValueContract>("SHOW_ANIMATION", v => anim = v.value);
        Do("type ChatInput /anim Jump");
        Do("key Enter");
        WaitFor(() => anim == "Jump");

        // bob comes back while alice is outside the lobby scene: his avatar is not spawned, his animation is skipped
        // (his move comes after it)
        GameManager.LoadScene("Creator");
        WaitFor(() => UICreator.Instance != null);
        bob.Leave(true);
        WaitFor(() => GameManager.LobbyRoomManager.GetUserById(_bobId) == null);
        bob = JoinBob();
        WaitFor(() => GameManager.LobbyRoomManager.GetUserById(_bobId) != null);
        _errors.Clear();
        bob.Send("SHOW_ANIMATION", "Jump");
        bob.Send("ON_MOVE", new { x = 2f, y = 0f, z = 1f });
        WaitFor(() => GameManager.LobbyRoomManager.GetUserById(_bobId).schema.x == 2f);
        Assert.Empty(_errors);
    }

    [Fact]
    public void DuelChallengeDeclinedThenAccepted()
    {
        BootAndRegister("alice");
        var bob = JoinBob();
        var aliceId = GameManager.Data.profile.id;
        WaitFor(() => Avatar(_bobId) != null);
        LobbyRoomManager.ChallengeContract invite = null;
        LobbyRoomManager.ChallengeResponseContract answer = null;
        bob.OnMessage<LobbyRoomManager.ChallengeContract>("CHALLENGE_INVITE", c => invite = c);
        bob.OnMessage<LobbyRoomManager.ChallengeResponseContract>("CHALLENGE_RESPONSE", r => answer = r);

        // alice challenges bob from his profile (players list -> view), bob declines: alice is told
        Do("click ChatPlayersTab");
        WaitFor(() => UnityEngine.Object.FindObjectsOfType<ChatPlayerItemReferences>().Any(r => r.username.text == "bob"));
        Do("click \"" + UnityEngine.Object.FindObjectsOfType<ChatPlayerItemReferences>().First(r => r.username.text == "bob").name + "/viewButton\"");
        WaitFor(() => Shown("CombatButton"));
        Do("click CombatButton");
        WaitFor(() => invite != null && invite.from == aliceId && invite.to == _bobId);
        bob.Send("RESPOND_CHALLENGE", new { inviteId = invite.id, status = "decline" });
        var declined = GameManager.Localization.GetLocalizedValue("duel_invitation_declined");
        WaitFor(() => Screen().Contains(declined));
        Assert.False(GameManager.Connection.Battle.IsConnected);

        // bob challenges alice: his invite in her yes/no popup, declined, then a second accepted; both join the duel room
        var text = GameManager.Localization.GetLocalizedValue("duel_invitation", "bob");
        bob.Send("CHALLENGE_PLAYER", aliceId);
        WaitFor(() => Screen().Contains(text));
        answer = null;
        Do("click Negative");
        WaitFor(() => answer != null && !answer.Accepted);
        bob.Send("CHALLENGE_PLAYER", aliceId);
        WaitFor(() => Screen().Contains(text));
        Do("click Positive");
        WaitFor(() => answer.Accepted);
        var join = new ColyseusClient("ws://" + new Uri(GameHost.ServerUrl).Authority).JoinById<BattleState>(answer.roomId, new Dictionary<string, object> { { "access_token", _bobToken } });
        WaitFor(() => join.IsCompleted && GameManager.Connection.Battle.Current?.Id == answer.roomId);
        Assert.Equal(answer.roomId, join.Result.Id);

        // chat in the battle: both ways through the duel room
        WaitFor(() => Shown("UICombat") && Shown("ChatInput"));
        Do("type ChatInput good luck");
        Do("key Enter");
        WaitFor(() => join.Result.State.chat.items.Values.Any(m => m.message == "good luck"));
        join.Result.Send("CHAT_MESSAGE", "you too");
        WaitFor(() => Screen().Contains("bob: you too"));
    }
}
