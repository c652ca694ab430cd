using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Colyseus;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Lobby, chat and duel jobs: the game as alice, a raw client (REST + room) as bob.</summary>
public class LobbyTests : EngineTest
{
    string _bobId;

    /// <summary>A second player: registers and logs in over REST, then joins the lobby room.</summary>
    ColyseusRoom<LobbyState> JoinBob()
    {
        var http = new HttpClient { BaseAddress = new Uri(GameHost.ServerUrl + "api/") };
        Func<string, string, JObject> post = (route, body) => JObject.Parse(http.PostAsync(route,
            new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
        post("account/register", "{\"email\":\"bob@example.com\",\"password\":\"secret123\",\"username\":\"bob\"}");
        var item = post("account/login", "{\"email\":\"bob@example.com\",\"password\":\"secret123\"}")["item"];
        _bobId = (string)item["id"];
        var join = new ColyseusClient("ws://" + new Uri(GameHost.ServerUrl).Authority)
            .JoinOrCreate<LobbyState>("lobby", new Dictionary<string, object> { { "access_token", (string)item["access_token"] } });
        WaitFor(() => join.IsCompleted);
        return join.Result;
    }

    static LobbyPlayer Player(ColyseusRoom<LobbyState> room, string id) => room.State.players.items.Values.FirstOrDefault(p => p.id == id);

    static WorldCreatureController Avatar(string id) => GameManager.LobbyRoomManager.GetUserById(id)?.controller;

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

        WaitFor(() => !Shown("Cover"));
        Do("click Ground");
        WaitFor(() => Player(bob, aliceId).z > 4f);
        Do("click Cart");
        WaitFor(() => Player(bob, aliceId).isInCart);
        EngineLoop.RunFrames(30);
        var results = new List<RaycastResult>();
        Console.WriteLine("DBG " + Do("click Cart"));
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = GlobalInputManager.GetScreenPosition() }, results);
        Console.WriteLine("DBG ui " + string.Join(",", results.Select(r => r.gameObject.name + "<" + r.gameObject.transform.parent?.name + "<" + r.gameObject.transform.parent?.parent?.name+ "<" + r.gameObject.transform.root.name)) + " at " + GlobalInputManager.GetScreenPosition());
        WaitFor(() => !Player(bob, aliceId).isInCart);

        bob.Send("ON_MOVE", new { x = 4f, y = 0f, z = -3f });
        WaitFor(() => Vector3.Distance(Avatar(_bobId).transform.position, new Vector3(4f, 0f, -3f)) < 0.1f);
    }
}
