/*
 * Popup view for a player profile: avatar, names, team panel, the selected creature's stats and
 * type icon, and a duel button. Refresh rebuilds everything from the controller's team and User
 * and keeps Controller.LastSelection pointing at a creature in the team. RefreshOnlyCreature
 * updates just the creature area when the team panel reports a pick. ProfileReceived covers the
 * case where only extendedProfile is known and User is null. OnOpen refreshes only after
 * Initialize has run once, so the first Refresh comes from an outside call to Initialize or
 * ProfileReceived.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewUserProfile : PopupView
{
    [SerializeField] private TMP_Text username;
    [SerializeField] private TMP_Text usernameFull;
    public AvatarAsyncLoader Avatar;
    public UITeam teamPanel;
    public UIStats stats;
    [SerializeField] private TMP_Text creatureName;
    [SerializeField] private Image creatureType;
    public UIButton CombatButton;
    public UIButton ViewButton;

    /// <summary>
    /// Set by Initialize; until it is true, OnOpen does not refresh.
    /// </summary>
    private bool hasOpenedBefore = false;

    private bool _switchable = false;
    private Action<int> _selectionChanged;

    public override void OnOpen()
    {
        base.OnOpen();
        if (hasOpenedBefore)
        {
            Initialize();
        }
    }

    public ControllerUserProfile Controller => controller.As<ControllerUserProfile>();

    public void Initialize()
    {
        Refresh();
        hasOpenedBefore = true;
    }

    public void ProfileReceived()
    {
        LoadAvatar();

        if (Controller.User == null)
        {
            Refresh();
            // With no User, Refresh has just blanked both name fields, so they are filled from
            // extendedProfile: a compact name in one and the full name in the other.
            username.SetText(GameTextUtility.GetCompactName(Controller.extendedProfile.username));
            usernameFull.SetText(Controller.extendedProfile.username);
        }
    }

    private void SelectionChanged(string obj)
    {
        Controller.LastSelection = obj;
        RefreshOnlyCreature(Controller.LastSelection);
    }

    public void OnViewCreature()
    {
        // Searches User.creatures rather than the team list; FirstOrDefault gives null when no id
        // matches.
        var creatureMetadata = Controller.User.creatures.Where(find => find.id == Controller.LastSelection)
            .FirstOrDefault();

        var popup =
            GameManager.PopupOpen<ControllerCharacterInfo>(controller);
        popup.Initialize(creatureMetadata, UICharacter.OpenType.ViewWithOptions, Controller.User);
    }

    public void OnInviteToDuel()
    {
        // Only when the pvp section is enabled is the challenge sent and this popup closed;
        // otherwise a localized notice is shown.
        if (SessionData.CanEnterSection("pvp"))
        {
            GameManager.LobbyRoomManager.ChallengePlayer(Controller.User.id);
            Back();
        }
        else
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("this_section_is_disabled"));
        }
    }

    private void LoadAvatar()
    {
        // The local player's own profile uses the locally stored avatar and another player's uses
        // extendedProfile. With neither, the default avatar is set without loading.
        if (Controller.User != null && Controller.User.id == GameManager.Data.profile.id)
        {
            Avatar.ForceToUseDefaultAvatar();
            Avatar.Load(GameManager.Data.profile.avatar, AvatarAsyncLoader.AvatarSize.Big);
        }
        else if (Controller.extendedProfile != null)
        {
            Avatar.ForceToUseDefaultAvatar();
            Avatar.Load(Controller.extendedProfile.avatar, AvatarAsyncLoader.AvatarSize.Big);
        }
        else
        {
            Avatar.SetDefaultAvatar();
        }
    }

    private void Refresh()
    {
        LoadAvatar();
        var teamData = Controller.team;
        // With no team, the selection becomes empty, which makes RefreshOnlyCreature hide the
        // creature widgets, and the view button is hidden.
        if (teamData == null || teamData.Count <= 0)
        {
            Controller.LastSelection = "";
            ViewButton.gameObject.SetActive(false);
        }
        else
        {
            // Keeps the previous selection if that creature is still in the team, otherwise falls
            // back to the first creature, for example when the team changed between openings.
            if (string.IsNullOrEmpty(Controller.LastSelection))
            {
                Controller.LastSelection = teamData[0].id;
            }
            else
            {
                var isInTeam = teamData.Exists(find => find.id == Controller.LastSelection);
                if (!isInTeam)
                {
                    Controller.LastSelection = teamData[0].id;
                }
            }

            // LastSelection now names a team member, so this lookup finds that creature.
            var creatureMetadata = teamData.Where(find => find.id == Controller.LastSelection).FirstOrDefault();
            creatureType.sprite = creatureMetadata.CharacterTypeData.icon;

            ViewButton.gameObject.SetActive(true);
        }

        RefreshChallengeButton();

        if (Controller.User != null)
        {
            username.SetText(GameTextUtility.GetCompactName(Controller.User.FullUsername));
            usernameFull.SetText(Controller.User.FullUsername);
        }
        else
        {
            username.SetText("");
            usernameFull.SetText("");
        }

        // The team panel is shown only for teams of three or more creatures.
        if (teamData != null && teamData.Count >= 3)
        {
            teamPanel.gameObject.SetActive(true);
            if (teamData != null && teamData.Count > 0)
            {
                // SelectionChanged is the panel's callback, so a pick there updates LastSelection
                // and redraws the creature area.
                teamPanel.Init(teamData, true, SelectionChanged);
            }
        }
        else
        {
            teamPanel.gameObject.SetActive(false);
        }

        // Runs last, after the panel is built, so the panel's active creature, the stats and the
        // name reflect the final selection.
        RefreshOnlyCreature(Controller.LastSelection);
    }

    private void RefreshChallengeButton()
    {
        if (Controller.User == null)
        {
            CombatButton.gameObject.SetActive(false);
            return;
        }

        // The button shows only for someone else's profile opened with ViewWithOptions, and only
        // when the lobby reports that this user can be challenged.
        var isMine = GameManager.Data.profile.id == Controller.User.id;
        if (Controller.OpenType == UICharacter.OpenType.ViewWithOptions && !isMine)
        {
            if (GameManager.LobbyRoomManager.CanChallenge(Controller.User.id))
            {
                CombatButton.gameObject.SetActive(true);
            }
            else
            {
                CombatButton.gameObject.SetActive(false);
            }
        }
        else
        {
            CombatButton.gameObject.SetActive(false);
        }
    }

    private void RefreshOnlyCreature(string id)
    {
        // An empty id hides the stats, name and type icon instead of looking up a creature.
        if (string.IsNullOrEmpty(id))
        {
            stats.gameObject.SetActive(false);
            creatureName.gameObject.SetActive(false);
            creatureType.gameObject.SetActive(false);
            return;
        }

        stats.gameObject.SetActive(true);
        creatureName.gameObject.SetActive(true);
        creatureType.gameObject.SetActive(true);
        var creatureMetadata = Controller.team.Where(find => find.id == id).FirstOrDefault();
        stats.Init(new[] { true, true, true, true }, creatureMetadata);
        teamPanel.RefreshActiveCreature(id);
        creatureName.SetText(creatureMetadata.Name);
        creatureType.sprite = creatureMetadata.CharacterTypeData.icon;
    }
}
