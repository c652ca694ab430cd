/*
 * Team inventory screen. Initialize picks the selected team, destroys any existing rows and builds
 * one row per team from the shared team data. Rows report selection, edit toggles, removal and
 * primary changes back through callbacks. Removal, edits and primary changes go to the controller,
 * while selection stays local. Only one team is edited at a time, and leaving edit mode sends that
 * team's roster to the server.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIViewTeamInventory : PopupView
{
    //Main Scroll
    public RectTransform scrollRect;
    public UITeamInventoryItem scrollItem;


    List<UITeamInventoryItem> _teams;
    
    public string SelectedTeam;
    public string editModeTeam;
    public bool IsInEditMode;

    public UIControllerTeamInventory Controller
    {
        get
        {
            return this.controller as UIControllerTeamInventory;
        }
    }

    public override void OnClose()
    {
        base.OnClose();

        // Closing while editing saves the edited team's last layout in its row.
        if (IsInEditMode && !string.IsNullOrEmpty(editModeTeam))
        {
            for (int i = 0; i < _teams.Count; i++)
            {
                if (_teams[i].Data.id == editModeTeam)
                {
                    _teams[i].SaveLastLayout();
                }
            }
        }
    }

    public void Initialize()
    {
        // Selection prefers the active team, then the first team, and otherwise an empty id.
        var primaryTeam = GameManager.Data.teams.FirstOrDefault(team => team.isActive);
        if (primaryTeam != null)
            SelectedTeam = primaryTeam.id;
        else if (GameManager.Data.teams.Count > 0)
        {
            SelectedTeam = GameManager.Data.teams[0].id;
        }
        else
        {
            Debug.LogWarning("user has no teams!!?!?!?!");
            SelectedTeam = "";
        }

        // Old rows are destroyed before the list is rebuilt, so repeated calls don't duplicate
        // rows.
        _teams?.ForEach(old => Destroy(old.gameObject));
        _teams = new List<UITeamInventoryItem>();

        foreach (var item in GameManager.Data.teams)
        {
            CreateItem(item);
        }
    }

    public void CreateItem(TeamData data)
    {
        var item = Instantiate(scrollItem, scrollRect);
        item.Init(data.id, OnSelectionChange, OnEditStateChange, OnRemoveItem, OnSetPrimaryTeam, this);
        _teams.Add(item);
    }

    void OnRemoveItem(UITeamInventoryItem item)
    {
        Controller.DeleteTeam(item.Data.id);
    }

    public void RemoveItem(string idToRemove)
    {
        Destroy(_teams.FirstOrDefault(find => find.Data.id == idToRemove).gameObject);
        _teams.RemoveAll(team => team.Data.id == idToRemove || team == null);
    }

    void OnEditStateChange(string id)
    {
        // Toggling the team being edited ends edit mode and sends its roster. Toggling any other
        // team moves edit mode to that team without sending the previous one.
        if (IsInEditMode && id == editModeTeam)
        {
            IsInEditMode = false;
            editModeTeam = "";

            Controller.UpdateTeam(
                id, 
                GetRosterByTeam(id)
                );
        }
        else
        {
            editModeTeam = id;
            IsInEditMode = true;
        }

        foreach (var item in _teams)
        {
            item.Refresh();
        }
    }

    void OnSelectionChange(string id)
    {
        // Selection changes are ignored while a team is being edited.
        if (IsInEditMode)
            return;

        SelectedTeam = id;
        foreach (var item in _teams)
        {
            item.Refresh();
        }
    }

    void OnSetPrimaryTeam(string id)
    {
        Controller.ActivateTeam(id);
    }

    public void OnPrimaryTeamHasSet()
    {
        foreach (var item in _teams)
        {
            item.Refresh();
        }
        UIMain.Instance.team.Init(GameManager.Data.Team, true);
    }

    public void CreateNewTeam()
    {
        Controller.CreateTeam();
    }
    
    public string[] GetRosterByTeam(string id)
    {
        // The roster always has SlotCount entries and unused slots stay null, e.g. two creatures
        // fill slots 0 and 1.
        var result = new string[UITeamInventoryItem.SlotCount];

        for (int i = 0; i < _teams.Count; i++)
        {
            if (_teams[i].Data.id == id)
            {
                for (int creature = 0; creature < _teams[i].Data.creatures.Count; creature++)
                {
                    result[creature] = _teams[i].Data.creatures[creature];
                }
                break;
            }
        }


        return result;
    }
}
