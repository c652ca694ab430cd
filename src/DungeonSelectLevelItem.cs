using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tile in the dungeon level picker; shows number, completion, boss or tile visuals and whether
/// the level can be played.
/// </summary>
public class DungeonSelectLevelItem : MonoBehaviour
{
    public Image banner;
    public Image banner2;
    public Image background;
    public GameObject selectionBorder;
    public TMP_Text title;
    public Image checkmark;

    private ViewDungeonSelect _ctx;

    public GameObject dotTopRight;
    public GameObject dotLeft;
    
    private bool _canPlay;

    private UnityEngine.Events.UnityAction<DungeonSelectLevelItem> OnClick;
    
    public void InitForDungeon(int bracket, int level, ViewDungeonSelect ctx)
    {
        _ctx = ctx;
        
        // Set text
        title.SetText((level + 1) + ".");
        
        // Check if this level is completed
        bool completed = GameManager.Data.DungeonIsCompleted(bracket, level);
        checkmark.gameObject.SetActive(completed);
        
        // First level in the bracket, check if bracket is playable (is previous bracket completed)
        if (level == 0)
        {
            // The first level of a bracket depends only on whether the bracket itself is open.
            _canPlay = GameManager.Data.BracketIsPlayable(bracket);
        }
        // Not the first level in bracket, in order to play this level need to complete previous level
        else
        {
            if (!GameManager.Data.DungeonIsCompleted(bracket, level - 1))
            {
                _canPlay = false;
            }
            else
            {
                // available to play
                _canPlay = true;
            }
        }
        
        // Dungeon with boss have a special background sprite
        if (Database.Dungeons.ActiveDungeon.config.dungeonsList[level].ContainsBoss())
        {
            // A level with a boss ignores its own first tile and always uses the shared "dungeon"
            // sprite and colour.
            background.sprite =
                Database.Sprites.DungeonLevelBackgrounds.GetSpriteById("dungeon");

            banner.color = Database.Colors.GetDungeonColorByTile(
                "dungeon");
        }
        else
        {
            background.sprite =
                Database.Sprites.DungeonLevelBackgrounds.GetSpriteById(Database.Dungeons.ActiveDungeon.config.dungeonsList[level]
                    .FirstTileVisual());

            banner.color = Database.Colors.GetDungeonColorByTile(
                Database.Dungeons.ActiveDungeon.config.dungeonsList[level].FirstTileVisual());
        }

        // Locked levels that are not completed are drawn at 60% alpha; completed ones stay opaque
        // even if now locked.
        background.color =  (_canPlay || completed) ? Color.white : new Color(1, 1, 1 ,0.6f);
        
        // Every tile starts deselected; the caller marks the chosen one afterwards.
        ToggleSelection(false);
    }
    
    public void SetOnClickEvent(UnityEngine.Events.UnityAction<DungeonSelectLevelItem> item)
    {
        OnClick = item;
    }

    public void ToggleSelection(bool isSelected)
    {
        selectionBorder.SetActive(isSelected);
    }

    public void OnSelect()
    {
        // Throws if SetOnClickEvent was not called before the tile is clicked.
        OnClick.Invoke(this);
    }
}
