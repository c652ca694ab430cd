/*
 * Shows another player's profile. Initialize resets the per-player state, looks up the locally
 * known metadata and derives a provisional team from it. Unless the player is a known NPC, it then
 * asks the server for the full profile. The view is initialized right away and is told separately
 * when the server profile arrives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ZeeverseContracts;

public class ControllerUserProfile : PopupController
{
    public string userId;
    public UICharacter.OpenType OpenType;
    public string LastSelection;

    public ViewUserProfile UserProfileView { get { return view.As<ViewUserProfile>(); } }

    public ProfileItem extendedProfile;
    public UserMetadata userMeta;
    public List<CreatureMetadata> team;
    public UserMetadata User { get { return SessionData.GetUserMetadataInformationById(userId); } }

    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous, layer);
    }

    public void Initialize(string id, UICharacter.OpenType openType = UICharacter.OpenType.ViewWithOptions)
    {
        this.userMeta = SessionData.GetUserMetadataInformationById(id);

        this.userId = id;
        this.extendedProfile = null;
        this.OpenType = openType;
        LastSelection = "";
        team = null;

        if (userMeta != null)
        {

            // A stored team lists creature ids. Only owned creatures whose id appears in it are
            // kept, in the order of the creature list.
            if (userMeta.team != null && userMeta.team.Length > 0)
            {
                if (this.userMeta.creatures != null)
                {
                    team = this.userMeta.creatures.Where(creature => userMeta.team.Contains(creature.id)).ToList();
                }
            }
            else
            {
                if (this.userMeta.creatures != null)
                {
                    // Without a stored team, the first three creatures are used, e.g. five owned
                    // creatures give the first three.
                    team = this.userMeta.creatures.Take(3).ToList();
                }
            }
        }


        // Players with no local metadata are always requested; NPCs with local metadata never are.
        if (userMeta == null || !this.userMeta.isNpc)
        {
            GameManager.Connection.GetProfile(id, OnGetProfile);
        }

        UserProfileView.Initialize();
    }

    /// <summary>
    /// The server's creature list replaces the team worked out locally; a late answer for a player
    /// no longer shown is dropped.
    /// </summary>
    void OnGetProfile(ZeeverseAPIResponse api)
    {
        if (api.Success)
        {
            var response = JsonUtility.FromJson<ProfileContract>(api.text);
            if (response.item.id != userId)
            {
                return;
            }
            extendedProfile = response.item;
            team = extendedProfile.creatures;
            if (view != null)
            {
                view.As<ViewUserProfile>().ProfileReceived();
            }
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();
        // Refocus re-initializes only the view, keeping the fetched profile and team as they are.
        UserProfileView.Initialize();
    }
}
