using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Colyseus;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The stand-in server's REST API as another session uses it (another player, or the same account earlier).</summary>
static class Api
{
    static readonly HttpClient Http = new HttpClient();

    public static JObject Call(string method, string route, string body = null, string token = null)
    {
        var req = new HttpRequestMessage(new HttpMethod(method), GameHost.ServerUrl + "api/" + route);
        if (body != null) req.Content = new StringContent(body, Encoding.UTF8, "application/json");
        if (token != null) req.Headers.Add("Authorization", "Bearer " + token);
        return JObject.Parse(Http.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
    }

    /// <summary>Signs up (password secret123) and logs in; returns the login item {id, access_token}.</summary>
    public static JToken Register(string name)
    {
        Call("POST", "account/register", "{\"email\":\"" + name + "@example.com\",\"password\":\"secret123\",\"username\":\"" + name + "\"}");
        return Call("POST", "account/login", "{\"email\":\"" + name + "@example.com\",\"password\":\"secret123\"}")["item"];
    }

    /// <summary>A click on that very object (the console picks among objects of one name).</summary>
    public static void Click(Component c)
    {
        ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
    }
}

public class QuestTests : EngineTest
{
    [Fact]
    public void ClaimsFinishedQuestOnly()
    {
        Boot();
        // an earlier session of dora's sends three chat lines: the chat quest is done, the others are not
        var token = (string)Api.Register("dora")["access_token"];
        var join = new ColyseusClient("ws://" + new System.Uri(GameHost.ServerUrl).Authority)
            .JoinOrCreate<LobbyState>("lobby", new Dictionary<string, object> { { "access_token", token } });
        WaitFor(() => join.IsCompleted);
        for (int i = 0; i < 3; i++) join.Result.Send("CHAT_MESSAGE", "hi");
        WaitFor(() => (int)Api.Call("GET", "account/quests/daily", null, token)["item"]["quests"][2]["progress"] == 3);
        join.Result.Leave().Wait();

        StandInServer.GameServer.Accounts.GiveMask("dora@example.com");
        LogIn("dora");
        WaitFor(() => GameManager.Data.dailyQuests != null);
        Assert.Contains("Badge: !", Do("screen"));   // on the DailyTasks button
        Do("click DailyTasks");
        WaitFor(() => Shown("completedTasks"));
        Assert.Equal("1/3", GameObject.Find("completedTasks").GetComponent<TMPro.TMP_Text>().text);
        var items = GameManager.CommonUI.Popups.Get<ControllerDailyTasks>().view.GetComponentsInChildren<DailyTaskItem>();
        var chat = items.Single(i => i.progressBarTitle.text == "3/3");
        var open = items.First(i => i.progressBarTitle.text == "0/1");
        Assert.True(chat.notif.Badge.activeSelf);
        Assert.False(open.notif.Badge.activeSelf);

        Api.Click(open.claimButton);        // unfinished: the button refuses
        Api.Click(chat.claimButton);
        WaitFor(() => chat.checkbox.activeSelf);
        Assert.False(chat.notif.Badge.activeSelf);
        Assert.DoesNotContain("Badge: !", Do("screen"));
        Assert.Equal("17", GameObject.Find("ZeeCoinsAmount").GetComponent<TMPro.TMP_Text>().text);   // 10 + 5 x 1.5 (mask)
        var quests = Api.Call("GET", "account/quests/daily", null, token)["item"]["quests"];
        Assert.Equal(0L, (long)quests[0]["claimedAt"]);
        Assert.NotEqual(0L, (long)quests[2]["claimedAt"]);

        // reopened: the claimed quest shows its check and no button
        Do("click Back");
        Do("click DailyTasks");
        WaitFor(() => Shown("Claimed"));
        var again = GameManager.CommonUI.Popups.Get<ControllerDailyTasks>().view.GetComponentsInChildren<DailyTaskItem>().Single(i => i.progressBarTitle.text == "3/3");
        Assert.False(again.claimButton.gameObject.activeSelf);

        // opened before the quests come in: the popup opens empty, without a failure
        Do("click Back");
        GameManager.Data.dailyQuests = null;
        var errors = new List<string>();
        System.Action<LogType, string> onLog = (type, message) => { if (type == LogType.Exception) errors.Add(message); };
        Debug.Logged += onLog;
        Do("click DailyTasks");
        Debug.Logged -= onLog;
        Assert.Empty(errors);
    }
}
