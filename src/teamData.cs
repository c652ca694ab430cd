/*
 * A serializable team: an id, an active flag that SaveData.SetPrimaryTeam sets, and an ordered
 * list of creature ids.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TeamData
{
    public string id;
    public bool isActive;
    public List<string> creatures;

    public TeamData(string id, List<string> team)
    {
        this.id = id;
        this.isActive = false;
        // Stores the caller's list reference, so later changes to that list show up in the team.
        creatures = team;
    }

    public bool HasValidTeam()
    {
        // Any null or empty slot makes the team invalid. An empty list counts as valid.
        for (int i = 0; i < creatures.Count; i++)
        {
            if(string.IsNullOrEmpty(creatures[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// isActive keeps its default of false.
    /// </summary>
    public TeamData(string id)
    {
        this.id = id;
        creatures = new List<string>();
    }

}
