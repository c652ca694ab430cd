/*
 * Each test boots and registers, edits GameManager.Data directly, then drives screens by clicking
 * named objects and reads TMP texts back. The lobby test adds a second account that logs in over
 * HTTP and joins the lobby through a Colyseus client, so it sees what other players see.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Colyseus;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Creature inventory and info, the lobby creature, the item inventory and egg hatching.</summary>
public class InventoryTests : EngineTest
{
    /// <summary>A click, then a few frames (a closed popup goes at the end of the frame).</summary>
    static void Click(string name) { Do("click " + name); EngineLoop.RunFrames(3); }

    static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Only the first grid row counts, since other rows have their own SlotN objects. First throws
    /// if that row has no such slot.
    /// </summary>
    static CharacterGridItemSubItem Slot(int i) =>
        UnityEngine.Object.FindObjectsOfType<CharacterGridItemSubItem>().First(s => s.name == "Slot" + i && s.transform.parent.name == "Row 0");

    [Fact]
    public void InfoStatsFollowAttributeTogglesPagingAndScrollKept()
    {
        BootAndRegister();
        var zees = GameManager.Data.Creatures;
        // Karma at rarity 2 plus three speed attributes at rarity 0 make the karma bonus the only
        // one to check.
        zees[2].attributes = new[] { Attr("karma", 2), Attr("speed", 0), Attr("speed", 0), Attr("speed", 0) };
        Click("Collection");
        Click("Row 0/Slot2");
        Assert.Equal(zees[2].Name, Text("creatureName"));
        var grid = UnityEngine.Object.FindObjectOfType<CharacterGridListAdapter>();
        grid.SetNormalizedPosition(0.5);

        Click("ViewCreature");
        Assert.Equal("+15%", Text("Attribute0Value"));
        // Base karma 2000 plus the +15% bonus gives 2300. Toggling Attribute0 off removes the
        // bonus, leaving 2000.
        Assert.StartsWith("2300 (+", Text("KarmaValue"));
        Click("Attribute0");
        Assert.Equal("2000", Text("KarmaValue"));
        Click("Back");
        // The grid scroll set to 0.5 before viewing must survive the round trip through the info
        // screen.
        Assert.Equal(0.5, UnityEngine.Object.FindObjectOfType<CharacterGridListAdapter>().GetNormalizedPosition(), 3);

        Click("ViewCreature");
        EngineLoop.RunFrames(30); // paging is locked for a third of a second
        // Paging right shows the next creature, and Back then selects that creature's slot in the
        // grid.
        Click("rightButton");
        Assert.Equal("LVL " + zees[3].level, Text("creatureLevel"));
        Click("Back");
        Assert.True(Slot(3).selection.activeSelf);

        // A creature whose server stats list no abilities: three empty action slots, no ability.
        var bare = ScriptableObject.CreateInstance<ZeeData>();
        bare.serverStats = new FileManager.ZeeServerData { abilities = new string[0] };
        // Assert.Equal compares arrays element by element, so this demands exactly three null
        // actions.
        Assert.Equal(new CombatAction[3], bare.AllActions);
        Assert.Null(bare.GetAbility(1));
        Assert.Null(bare.GetAbility(3));
    }

    static CreatureMetadata.Attribute Attr(string stat, int rarity) => new CreatureMetadata.Attribute { stat = stat, rarity = rarity };

    [Fact]
    public void AssignedLobbyCreatureShownToOthersAndKept()
    {
        BootAndRegister();
        // A second account, bob, is made through the HTTP API and joins the lobby as another
        // player would.
        var http = new HttpClient { BaseAddress = new Uri(GameHost.ServerUrl + "api/") };
        Func<string, string, JObject> post = (route, body) => JObject.Parse(http.PostAsync(route,
            new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
        post("account/register", "{\"email\":\"bob@example.com\",\"password\":\"secret123\",\"username\":\"bob\"}");
        var token = (string)post("account/login", "{\"email\":\"bob@example.com\",\"password\":\"secret123\"}")["item"]["access_token"];
        var join = new ColyseusClient("ws://" + new Uri(GameHost.ServerUrl).Authority)
            .JoinOrCreate<LobbyState>("lobby", new System.Collections.Generic.Dictionary<string, object> { { "access_token", token } });
        WaitFor(() => join.IsCompleted);
        var me = GameManager.Data.profile.id;
        var id = GameManager.Data.Creatures[2].id;

        Click("Collection");
        Click("Row 0/Slot2");
        Click("AssignButton");
        Assert.True(Slot(2).character.ActiveInLobby.activeSelf);
        Assert.False(Slot(0).character.ActiveInLobby.activeSelf);
        // Bob's copy of the lobby state must show the assigned creature id on our player, and our
        // own lobby must show it on our character.
        WaitFor(() => join.Result.State.players.items.Values.Any(p => p.id == me && p.lobbyCreatureId == id));
        WaitFor(() => GameManager.LobbyRoomManager.GetUserById(me).controller.MetaData?.id == id);
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
        // The users endpoint shows the choice was stored on the server, not only broadcast.
        Assert.Equal(id, (string)JObject.Parse(http.GetStringAsync("users/" + me).Result)["item"]["lobbyCreatureId"]);
    }

    [Fact]
    public void EggHatchesOnlyWithEnoughCoins()
    {
        BootAndRegister();
        // Collecting item id 4 puts an egg in the inventory before it is opened.
        new Item { itemId = "4", id = "egg_1", amount = 1 }.Collect("dungeon");
        int owned = GameManager.Data.Creatures.Count;
        Click("Inventory");
        Assert.Equal("Gems", Text("creatureName"));  // currencies first
        Assert.DoesNotContain("hatchPrice", Do("screen"));  // hatching is hidden in the alpha build
        int items = GameManager.Data.Inventory.Count;
        GameManager.CommonUI.Popups.Get<ControllerItemInventory>().ItemInventoryView.OnHatchEgg();  // gems selected: nothing hatches
        EngineLoop.RunFrames(3);
        Assert.Equal(items, GameManager.Data.Inventory.Count);
        Click("Row 0/Slot3");
        Assert.Equal("Egg", Text("creatureName"));
        var view = GameManager.CommonUI.Popups.Get<ControllerItemInventory>().ItemInventoryView;

        // Taking 450 coins makes the hatch unaffordable. Giving them back lets it go through and
        // leave 400, so the hatch costs the starting coins minus 400.
        GameManager.Data.SpendCurrency(450, ItemType.SecondaryCurrency);
        view.OnHatchEgg();  // the HatchEgg button's click (hidden in the alpha build)
        EngineLoop.RunFrames(3);
        Assert.Contains("Not enough Coins", Do("screen"));
        Assert.Contains(GameManager.Data.Inventory, i => i.id == "egg_1");

        GameManager.Data.AddCurrency(450, ItemType.SecondaryCurrency);
        view.OnHatchEgg();
        // Hatching opens the creator and adds the creature. Leaving with Home before naming it
        // brings a prompt.
        WaitFor(() => UICreator.Instance != null && GameManager.Data.Creatures.Count > owned);
        Assert.DoesNotContain(GameManager.Data.Inventory, i => i.id == "egg_1");
        Assert.Equal(400, GameManager.Data.profile.SecondaryCurrency);
        Click("Home");
        Assert.Contains("Please enter a name", Do("screen"));
        Do("type NameInput Sparky");
        Click("Home");
        WaitForLobby();
        // Distinct guards against the hatched creature being listed twice.
        Assert.Equal(owned + 1, GameManager.Data.Creatures.Distinct().Count());
        Assert.Equal(owned + 1, GameManager.Data.Creatures.Count);
        Assert.Equal("Sparky", GameManager.Data.Creatures.Last().name);

        // an evolution raises one attribute, any of them
        var zee = GameManager.Data.Creatures[0];
        zee.attributes = new[] { Attr("speed", 0), Attr("karma", 0) };
        bool evolved = false;
        GameManager.LoadScene("Creator", () =>
        {
            // The for-increment resets evolution to 1 after every call, so all 40 Evolve calls
            // start from the same stage. Each raises one attribute's rarity by one, hence the sum
            // of 40.
            for (int i = 0; i < 40; i++, zee.evolution = 1) CreatorManager.Instance.Evolve(zee);
            evolved = true;
        }, false, 0f);
        WaitFor(() => evolved);
        Assert.Equal(40, zee.attributes.Sum(a => a.rarity));
        // The second attribute rising shows the pick is not always the first.
        Assert.NotEqual(0, zee.attributes[1].rarity);
    }
}
