using System;
using UnityEngine;

/// <summary>
/// Datatype that holds information about a in a game operating user.
/// </summary>
[Serializable]
public class UserGameData
{
    [SerializeField]
    private string _id;
    [SerializeField]
    private TeamType _teamType;

    private UserMetadata _metadata;

    /// <summary>
    /// The unique id of the user.
    /// </summary>
    public string Id { get { return _id; } }

    /// <summary>
    /// The associated <see cref="TeamType"/> the user is assigned to.
    /// </summary>
    public TeamType TeamType { get { return _teamType; } }

    /// <summary>
    /// The associated <see cref="UserMetadata"/> the user is linked to.
    /// </summary>
    public UserMetadata Metadata { get { return _metadata; } }

    /// <summary>
    /// isBot is accepted but not stored.
    /// </summary>
    public UserGameData(string id, bool isBot, TeamType team, UserMetadata meta)
    {
        _id = id;
        _teamType = team;
        _metadata = meta;
    }
}
