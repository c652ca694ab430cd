/*
 * Manages the player's teams. Opening loads the team list from the server until a load succeeds;
 * after that, opens only redraw the view. Create, delete, update and activate each send one
 * request and update the shared team data from the reply. Delete, update and activate set locked
 * until their answer arrives. Replies to create, load and activate touch the view only when it
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ZeeverseContracts;

public class UIControllerTeamInventory : PopupController
{
    /// <summary>
    /// True while a team-list request is waiting for its answer.
    /// </summary>
    bool didRequestTeams;

    /// <summary>
    /// Set by any successful load or create, and cleared when an update fails, which forces a
    /// reload.
    /// </summary>
    public bool HasTeams { get; set; }


    public UIViewTeamInventory View { get { return view as UIViewTeamInventory; } }


    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);
        Initialize();
    }

    public void Initialize()
    {
        // Without loaded teams, the view is initialized later by OnGetTeams instead of here.
        if (!HasTeams)
        {
            GetTeams();
            return;
        }
        else
        {
            View.Initialize();
        }
    }

    /// <summary>
    /// One request at a time: the flag is cleared by the answer. Each lobby entry reloads the teams,
    /// since this popup outlives a logout.
    /// </summary>
    public void GetTeams()
    {
        if (!didRequestTeams)
        {
            didRequestTeams = true;
            ZeeverseApi.Get("account/teams", null, OnGetTeams);
        }
    }

    void OnCreateTeam(ZeeverseAPIResponse obj)
    {
        if (obj.Success)
        {
            HasTeams = true;
            var data = JsonUtility.FromJson<TeamData>(obj.text);
            GameManager.Data.teams.Add(data);
            if (View != null)
            {
                View.CreateItem(data);
            }
        }
        else
        {
            GameManager.AddSystemMessage(
                obj.error,
                SystemMessages.MessageType.error
                );
        }
    }

    public void CreateTeam()
    {
        // At most 10 teams are allowed; at 10 or more, no request is sent.
        if (GameManager.Data.teams.Count >= 10)
        {
            GameManager.AddSystemMessage(
                GameManager.Localization.GetLocalizedValue("too_much_teams"), SystemMessages.MessageType.warning);
            return;
        }
        // The new team starts with the creatures of the first team in the list, so at least one
        // team must exist.
        var data = GameManager.Data.teams[0];
        var requestData = new CreateNewTeamContract()
        {
            creatures = data.creatures
        };
        
        ZeeverseApi.Post("account/teams", null, JsonUtility.ToJson(requestData), OnCreateTeam, false);
    }
    
    void OnGetTeams(ZeeverseAPIResponse obj)
    {
        didRequestTeams = false;
        if (obj.Success)
        {
            HasTeams = true;
            // Replaces the whole team list, then recomputes the primary team before the main
            // screen redraws with it.
            GameManager.Data.teams = JsonUtility.FromJson<TeamDataWrapper>(obj.text).items;
            GameManager.Data.RefreshPrimaryTeam();
            UIMain.Instance.team.Init(GameManager.Data.Team, true);
            View?.Initialize();
        }
        else
        {
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);
        }

    }

    public bool locked;
    string deleteId;

    public void DeleteTeam(string id)
    {
        // Only an existing, non-active team is deleted. An unknown id or the active team just
        // shows the error and unlocks.
        var team = GameManager.Data.teams.FirstOrDefault(candidate => candidate.id == id);
        this.locked = true;
        if (team != null && !team.isActive)
        {
            // The id is kept for OnDeleteTeam, since the reply callback receives no id.
            deleteId = id;
            ZeeverseApi.Delete(string.Format("account/teams/{0}", id), null, OnDeleteTeam, false);
        }
        else
        {
            locked = false;
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("cant_delete_active_team"), SystemMessages.MessageType.error);
        }
    }

    void OnDeleteTeam(ZeeverseAPIResponse obj)
    {
        locked = false;
        if (obj.Success)
        {
            GameManager.Data.teams.RemoveAll(team => team.id == deleteId);
            View.RemoveItem(deleteId);
        }
        else
        {
            deleteId = "";
            GameManager.AddSystemMessage(obj.error, SystemMessages.MessageType.error);
        }
    }

    public void UpdateTeam(string teamId, string[] roster)
    {
        // The roster is sent as given, including any null slots left by GetRosterByTeam.
        var data = new UpdateTeamContract() { id = teamId, creatures = roster };

        this.locked = true;
        ZeeverseApi.Put(
            string.Format("account/teams/{0}", teamId),
            null,
            JsonUtility.ToJson(data),
            OnUpdateTeam
            );
    }

    void OnUpdateTeam(ZeeverseAPIResponse obj)
    {
        this.locked = false;
        if (obj.Success)
        {
            GameManager.Data.RefreshPrimaryTeam();
            UIMain.Instance.team.Init(GameManager.Data.Team, true);
            var data = JsonUtility.FromJson<UpdateTeamContract>(obj.text);
            // The lobby is told only when the updated team is the active one.
            if (GameManager.Data.GetTeamData(data.id).isActive)
            {
                GameManager.Connection.Lobby.TeamDataUpdated(data.creatures);
            }
        }
        else
        {
            // On failure, clearing HasTeams makes Initialize reload the team list from the server,
            // replacing the local team data.
            HasTeams = false;
            Initialize();
        }
    }

    public void ActivateTeam(string teamId)
    {
        this.locked = true;
        ZeeverseApi.Put(
            string.Format("account/teams/{0}/active", teamId),
            null,
            "",
            OnActivateTeam
            );
    }

    /// <summary>
    /// A refused request keeps the current primary team.
    /// </summary>
    void OnActivateTeam(ZeeverseAPIResponse obj)
    {
        this.locked = false;
        if (!obj.Success)
        {
            return;
        }
        var data = JsonUtility.FromJson<ActivateTeamContract>(obj.text);
        GameManager.Data.SetPrimaryTeam(data.id);
        UIMain.Instance.team.Init(GameManager.Data.Team, true);
        if (View != null)
        {
            View.OnPrimaryTeamHasSet();            
        }
        // After activation, the lobby receives the new current team's creature ids.
        GameManager.Connection.Lobby.TeamDataUpdated(
            GameManager.Data.CurrentTeamCreatures.ToArray()
            );
    }
}


/// <summary>
/// Wrapper that lets JsonUtility read the team array from an object with an items field.
/// </summary>
[System.Serializable]
public class TeamDataWrapper
{
    public List<TeamData> items;
}
