using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Teams: loaded at lobby start, create, edit with the picker, activate, delete; the HUD strip and the lobby follow.</summary>
public class TeamTests : EngineTest
{
    static void Click(string name) { Do("click " + name); EngineLoop.RunFrames(3); }

    static List<TeamData> Teams => GameManager.Data.teams;

    /// <summary>The teams as the server keeps them, asked with the game's own API.</summary>
    static List<TeamData> ServerTeams()
    {
        List<TeamData> result = null;
        ZeeverseApi.Get("account/teams", null, r => result = JsonUtility.FromJson<TeamDataWrapper>(r.text).items);
        WaitFor(() => result != null);
        return result;
    }

    [Fact]
    public void CreateEditActivateDeleteTeam()
    {
        BootAndRegister();
        WaitFor(() => Teams != null && Teams.Count == 1);
        Click("Team/2");              // a HUD strip card opens its creature's info
        Assert.Contains("creatureName: " + GameManager.Data.Team[2].Name, Do("screen"));
        Click("Back");
        var first = Teams[0];
        var zees = GameManager.Data.Creatures;
        Click("Teams");
        Click("NewTeam");
        WaitFor(() => Teams.Count == 2);
        var team = Teams[1];

        Click("editButton");          // the newest card
        Click("TeamSlot2");           // the picker leaves out the creatures in slots 0 and 1
        Assert.Equal(2, Object.FindObjectsOfType<CharacterGridItemSubItem>().Count(s => s.character.gameObject.activeSelf));
        Click("Row 0/Slot1");
        Click("editButton");          // leaving edit mode sends the roster
        WaitFor(() => ServerTeams().Single(t => t.id == team.id).creatures[2] == zees[3].id);

        Click("setPrimaryButton");
        WaitFor(() => team.isActive && !first.isActive);
        EngineLoop.RunFrames(3);
        Assert.Equal(team.creatures, UIMain.Instance.team.GetComponentsInChildren<UICharacterSelect>().Select(c => c.Data.id));  // the HUD strip
        var me = GameManager.Data.profile.id;
        WaitFor(() => GameManager.Connection.Lobby.Current.State.players.items.Values.Single(p => p.id == me).team.items.Values.Contains(zees[3].id));

        var controller = GameManager.CommonUI.Popups.Get<UIControllerTeamInventory>();
        controller.DeleteTeam(team.id);   // the active one: refused
        EngineLoop.RunFrames(3);
        Assert.Contains("The active team can't be deleted", Do("screen"));
        Assert.False(controller.locked);
        controller.ActivateTeam("no-such-team");   // refused: the active team stays
        WaitFor(() => !controller.locked);
        Assert.True(team.isActive);
        Assert.Same(team, Teams.Single(t => t.isActive));

        var profile = GameManager.Instance.connectionProfile;
        var api = profile.mainUrlStage;
        profile.mainUrlStage = profile.mainUrlProd = "http://127.0.0.1:1/api/";   // the server out of reach
        Click("removeButton");        // only the inactive card shows it
        WaitFor(() => !controller.locked);
        Assert.Equal(2, Teams.Count);
        profile.mainUrlStage = profile.mainUrlProd = api;

        Click("removeButton");
        WaitFor(() => Teams.Count == 1 && ServerTeams().Count == 1);
        Assert.Equal(team.id, ServerTeams()[0].id);

        // Picker with every creature left out: its message.
        GameManager.PopupOpen<ControllerCreaturePicker>().Initialize(_ => { }, zees.Select(c => c.id).ToList());
        EngineLoop.RunFrames(3);
        Assert.Contains("You don't have enough creatures", Do("screen"));
    }

    [Fact]
    public void FailedEditReloadsTheList()
    {
        BootAndRegister();
        Click("Teams");
        var controller = GameManager.CommonUI.Popups.Get<UIControllerTeamInventory>();
        WaitFor(() => controller.HasTeams);
        var before = Teams;
        controller.UpdateTeam(Teams[0].id, new[] { "not-mine" });   // refused by the server: the teams are fetched again
        WaitFor(() => Teams != before);
        EngineLoop.RunFrames(3);
        Assert.Same(Teams[0], Object.FindObjectsOfType<UITeamInventoryItem>().Single().Data);
    }
}
