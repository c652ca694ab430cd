/*
 * Fills one leaderboard row from a LeaderboardListItemModel and opens that user's profile on
 * request. Initialize records Id and Rank, picks the normal or special background, toggles the
 * first child, sets the texts, currency icon, score colour and avatar, and shows a badge for the
 * top three. OnInfo opens the profile popup over the leaderboard and puts the leaderboard's scroll
 * position back afterwards.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItemLocator : MonoBehaviour
{
    private string _id;

    public string Id => _id;
    public long Rank { get; private set; }

    public Image background;
    public AvatarAsyncLoader avatarLoader;
    public TMP_Text username;
    public TMP_Text rank;
    public TMP_Text score;
    public Image scoreIcon;
    public Image specialRankImg;
    
    public void Initialize(LeaderboardListItemModel data, bool isLocalItem = false)
    {
        Rank = data.localRank;
        
        _id = data.id;

        // special case for local user
        if (isLocalItem == false)
        {
            // when viewing my profile we don't need this button to be visible
            transform.GetChild(0).gameObject.SetActive(GameManager.Data.profile.id != _id);
            background.sprite = Database.Sprites.leaderboardBgNormal;
        }
        else
        {
            background.sprite = Database.Sprites.leaderboardBgSpecial;
            transform.GetChild(0).gameObject.SetActive(true);
        }

        username.SetText(data.username);
        score.SetText(data.localScore);
        rank.SetText(data.localRank.ToString());
        // The score icon and text colour come from the secondary currency item, so every row uses
        // the same icon and colour.
        ItemData item = Database.Items.GetItemByType(ItemType.SecondaryCurrency);
        scoreIcon.sprite = item.GetIcon("");
        avatarLoader.Load(data.avatar, AvatarAsyncLoader.AvatarSize.Small);
        score.color = item.textColor;

        // top three ranks
        if (data.localRank <= 3)
        {
            specialRankImg.gameObject.SetActive(true);
            switch (data.localRank)
            {
                case 1:
                    specialRankImg.sprite = Database.Sprites.rank1;
                    break;
                case 2:
                    specialRankImg.sprite = Database.Sprites.rank2;
                    break;
                case 3:
                    specialRankImg.sprite = Database.Sprites.rank3;
                    break;
            }
        }
        else
        {
            specialRankImg.gameObject.SetActive(false);
        }
    }

    public void OnInfo()
    {
        var leaderboard  = GameManager.CommonUI.Popups.Get<ControllerLeaderboard>();

        // The scroll position is read before the popup opens and written back after, so the list
        // shows the same place once the profile is open.
        double position = leaderboard.GetScrollPosition();
        
        var userProfile = GameManager.PopupOpen<ControllerUserProfile>(leaderboard, false);
        userProfile.Initialize(_id, UICharacter.OpenType.ViewWithOptions);
        
        leaderboard.SetScrollPosition(position);
    }

   
}
