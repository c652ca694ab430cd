/*
 * Drives the dungeon selection popup. The chosen bracket and dungeon live on the controller as
 * selectedBracket and selectedDungeon, and every refresh method reads them. OnOpen restores the
 * saved bracket or picks one that fits the team's average level, selects the first unfinished
 * dungeon, rebuilds the path of dungeon items, and fills the labels, rewards and play button.
 * Switching bracket or tapping a dungeon writes those fields and reruns the same refreshes. OnPlay
 * starts the search once, a found match hands over to the controller's portal move, and OnDisable
 * saves the bracket to PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewDungeonSelect : PopupView
{
    public Image titleBackground;
    public TMP_Text enemyLevels;
    public TMP_Text selectedTitle;
    public TMP_Text tearsUsage;
    public TMP_Text stages;

    public GameObject recommendation;
    public GameObject isCompleted;

    public UIButton playButton;

    public Transform rewardParent;
    public GameObject rewardsTitle;

    public Image dungeonSelectBackground;

    public Transform levelsParent;
    
    public Transform dungeonsParent;
    public DungeonSelectLevelItem dungeonsPrefab;
    public GameObject horizontalItemPrefab;
    
    /// <summary>
    /// Rebuilt by RefreshDungeons in dungeon list order, so an item's index here is its dungeon
    /// index.
    /// </summary>
    private List<DungeonSelectLevelItem> dungeonsInstances;
    private List<GameObject> horizontalItemGroups;
    
    /// <summary>
    /// True on open and cleared by OnPlay. While false, bracket switching and play are ignored, and
    /// OnDisable skips restarting the lobby music.
    /// </summary>
    private bool _canPress = true;
    
    public UIResourceBox Primary;
    public UIResourceBox Secondary;
    public UIResourceBox Tears;

    public TMP_Text difficultyText;

    public ControllerDungeonSelect Controller => controller.As<ControllerDungeonSelect>();
    
    public int SelectedDungeon => Controller.selectedDungeon;
    
    public int SelectedBracket => Controller.selectedBracket;

    // ------------------------------
    // Methods (LifeCycle)
    // ------------------------------
    private void OnEnable()
    {
        // Subscribed on enable and removed on disable, so only a visible popup reacts to a found
        // match.
        GameManager.Connection.Battle.OnMatchFound += OnMatchFound;
    }

    private void OnDisable()
    {
        GameManager.Connection.Battle.OnMatchFound -= OnMatchFound;
        
        // Whatever bracket is selected when the popup closes becomes the starting bracket next
        // time.
        PlayerPrefs.SetInt("lastDungeonSelection", SelectedBracket);

        PlayerPrefs.Save();

        if (_canPress)
        {
            GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.Lobby, true);
        }
    }

    private void OnMatchFound()
    {
        GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("entering_dungeon"), SystemMessages.MessageType.info);
        
        controller.As<ControllerDungeonSelect>().OnMoveCharactersToPortal();
    }

    public override void OnOpen()
    {
        base.OnOpen();

        _canPress = true;
        dungeonsInstances = new List<DungeonSelectLevelItem>();
        horizontalItemGroups = new List<GameObject>();

        dungeonsPrefab.gameObject.SetActive(false);
        horizontalItemPrefab.gameObject.SetActive(false);
        
        // A default of -1 means nothing was saved, which lets the level match below choose the
        // bracket.
        var lastDungeonSelection = PlayerPrefs.GetInt("lastDungeonSelection", -1);
        
        Controller.selectedBracket = lastDungeonSelection;
        
        int accumulate = 0;

        for (int i = 0; i < GameManager.Data.Team.Count; i++)
        {
            accumulate += GameManager.Data.Team[i].level;
        }

        // Levels 4, 6 and 8 average to 6.0. The float division keeps fractions such as 5.5.
        var averageLevel = accumulate / (float)GameManager.Data.Team.Count;
        
        for (int i = 0; i < Database.Dungeons.DungeonBrackets.Count; i++)
        {
            var dungeonBracket = Database.Dungeons.DungeonBrackets[i];

            // Bounds are inclusive and the first matching bracket wins. With a saved selection the
            // match is skipped, so a saved bracket that is in range takes precedence.
            if (averageLevel >= dungeonBracket.minLevel && averageLevel <= dungeonBracket.maxLevel)
            {
                if (Controller.selectedBracket == -1)
                {
                    Controller.selectedBracket = i;
                    break;
                }
            }
        }
        
        // An average between brackets, an empty team or a stale saved index takes the first bracket.
        if (Controller.selectedBracket < 0 || Controller.selectedBracket > MaxBracketIndex)
            Controller.selectedBracket = 0;

        // The dungeon is chosen before the rebuild so the rebuild can highlight it, and the labels
        // and colors read the same index afterwards.
        RefreshLastDungeonSelection();
        
        RefreshDungeons();

        UpdateSelection();
        
        RefreshNewDesign();
        
        Primary.Refresh();
        Secondary.Refresh();
        Tears.Refresh();
    }
    
    void RefreshNewDesign()
    {
        // Fills the difficulty label, shows the recommendation, and themes the popup and portal
        // from the selected dungeon's tiles.
        var currentBracket = Database.Dungeons.DungeonBrackets[Controller.selectedBracket];
        var text = $"{GameManager.Localization.GetLocalizedValue("lvl_abbr")} {currentBracket.minLevel} - {currentBracket.maxLevel}";
        difficultyText.SetText(text);
        
        int accumulate = 0;

        for (int i = 0; i < GameManager.Data.Team.Count; i++)
        {
            accumulate += GameManager.Data.Team[i].level;
        }

        float level = accumulate / (float)GameManager.Data.Team.Count;
        // Uses the same team average as OnOpen, but against the bracket currently shown, so
        // switching away from the matching bracket hides the recommendation.
        var recommended = level >= currentBracket.minLevel && level <= currentBracket.maxLevel;

        recommendation.gameObject.SetActive(recommended);
        
        int tilesCount = Database.Dungeons.ActiveDungeon.config.dungeonsList.Count;
        
        var containsBoss = 
            Database.Dungeons.ActiveDungeon.config.dungeonsList[Controller.selectedDungeon].ContainsBoss();

        string visual = Database.Dungeons.ActiveDungeon.config.dungeonsList[Controller.selectedDungeon].FirstTileVisual();

        // A dungeon that contains a boss always uses the dungeon color key instead of its first
        // tile's visual.
        if (containsBoss)
        {
            visual = "dungeon";
        }

        dungeonSelectBackground.color = Database.Colors.GetDungeonColorByTile(visual);
        titleBackground.color = dungeonSelectBackground.color;
        
        for (int i = 0; i < MainManager.Instance.dungeonsPortal.items.Count; i++)
        {
            var item = MainManager.Instance.dungeonsPortal.items[i];

            if (item != null)
            {
                // colorOverLifetime is a particle module struct that refers back to its particle
                // system, so setting color on this local copy still updates the portal particles.
                var color = item.colorOverLifetime;

                color.color = Database.Colors.PortalParticles.GetGradient(visual);
            }
        }
        
        MainManager.Instance.dungeonsPortal.PointLightPortal.color = Database.Colors.PortalPointLights.GetColor(visual);
    }

    /// <summary>
    /// Destroys the previous items and rows, then lays out one item per dungeon in rows that
    /// alternate between one and two items, starting with one. Five dungeons give rows [0], [1, 2],
    /// [3] and [4].
    /// </summary>
    private void RefreshDungeons()
    {
        foreach (var dungeon in dungeonsInstances)
        {
            Destroy(dungeon.gameObject);
        }
        
        foreach (var horizontalItemGroup in horizontalItemGroups)
        {
            Destroy(horizontalItemGroup.gameObject);
        }
        
        horizontalItemGroups.Clear();
        dungeonsInstances.Clear();

        bool isWide = false;
        int horizontalItems = 0;

        List<DungeonSelectLevelItem> pendingRow = new List<DungeonSelectLevelItem>();

        for (int i = 0; i < Database.Dungeons.ActiveDungeon.config.dungeonsList.Count; i++)
        {
            // Created without a parent; it is moved under its row once the row is made.
            DungeonSelectLevelItem instance = Instantiate(dungeonsPrefab);
            
            dungeonsInstances.Add(instance);
            
            instance.gameObject.SetActive(true);
            
            instance.InitForDungeon(Controller.selectedBracket, i, this);
            instance.ToggleSelection(i == Controller.selectedDungeon);
            instance.SetOnClickEvent(OnSelectDungeons);

            pendingRow.Add(instance); 

            bool isLastElement = i == Database.Dungeons.ActiveDungeon.config.dungeonsList.Count - 1;
            
            // Both dots start hidden and are turned on per item below, depending on its place in
            // the row.
            instance.dotLeft.gameObject.SetActive(false);
            instance.dotTopRight.gameObject.SetActive(false);
            
            // If we hit the number limit of the row or this is the last element of the list, finish the row with a horizontal item.
            if (pendingRow.Count >= (isWide ? 2 : 1) || i == Database.Dungeons.ActiveDungeon.config.dungeonsList.Count - 1)
            {
                GameObject horizontalElementInstance = Instantiate(horizontalItemPrefab, dungeonsParent);
                
                horizontalItemGroups.Add(horizontalElementInstance);
                
                // Each new row goes to sibling index 1, in front of earlier rows, so the first
                // dungeon's row ends up last among the rows and child 0 of dungeonsParent keeps
                // its place.
                horizontalElementInstance.transform.SetSiblingIndex(1);
                horizontalElementInstance.gameObject.SetActive(true);

                // If only one element was added, we choose a correct designed horizontal item for it.
                if (pendingRow.Count == 1) 
                {
                    // A single-item row is 350 tall when it holds the final dungeon and 200
                    // otherwise. For the final dungeon, the lines also move to y -50 and the end
                    // dot is shown.
                    RectTransform rt = horizontalElementInstance.GetComponent<RectTransform>();
                    Vector2 size = rt.sizeDelta;
                    
                    if (isLastElement)
                    {
                        size.y = 350;
                    }
                    else
                    {
                        size.y = 200;
                    }
                    
                    rt.sizeDelta = size;
                    int lastHorizontalChildrenIndex = horizontalElementInstance.transform.childCount - 1;

                    // Depends on the row prefab's child order: the last child is the dot and the
                    // two before it are the lines.
                    RectTransform line1 = horizontalElementInstance.transform.GetChild(lastHorizontalChildrenIndex - 1).GetComponent<RectTransform>();
                    RectTransform line2 = horizontalElementInstance.transform.GetChild(lastHorizontalChildrenIndex - 2).GetComponent<RectTransform>();
                    RectTransform dotEvenXOffset = horizontalElementInstance.transform.GetChild(lastHorizontalChildrenIndex).GetComponent<RectTransform>();
                    
                    line1.gameObject.SetActive(true);
                    line2.gameObject.SetActive(true);

                    if (isLastElement)
                    {
                        dotEvenXOffset.gameObject.SetActive(true);
                    
                        var line1Position = line1.anchoredPosition;
                        line1Position.y = -50;
                        line1.anchoredPosition = line1Position;
                    
                        var line2Position = line2.anchoredPosition;
                        line2Position.y = -50;
                        line2.anchoredPosition = line2Position;
                    }
                    else
                    {
                        var line1Position = line1.anchoredPosition;
                        line1Position.y = 0;
                        line1.anchoredPosition = line1Position;
                    
                        var line2Position = line2.anchoredPosition;
                        line2Position.y = 0;
                        line2.anchoredPosition = line2Position;
                    }
                }
                    
                for (int j = 0; j < pendingRow.Count; j++)
                {
                    // Passing false keeps the item's local layout values rather than its world
                    // position when it moves under the row.
                    pendingRow[j].gameObject.transform.SetParent(horizontalElementInstance.transform, false);
                    // Each item also goes to index 1, so in a two-item row the second dungeon ends
                    // up before the first. dotLeft marks the first dungeon and dotTopRight the
                    // second.
                    pendingRow[j].transform.SetSiblingIndex(1);

                    // If only one element was added, it is scaled up when it is the last one.
                    if (pendingRow.Count == 1) 
                    {
                        RectTransform rt = pendingRow[j].GetComponent<RectTransform>();

                        if (isLastElement)
                        {
                            // Only the final dungeon, alone in its row, is scaled to 1.5. Other
                            // single items keep scale one and show the top-right dot.
                            rt.localScale = new Vector3(1.5f, 1.5f, 1.5f);

                        }
                        else
                        {
                            pendingRow[j].dotTopRight.SetActive(true);
                            rt.localScale = Vector3.one;
                        }
                    }
                    else
                    {
                        
                        if (j == 0)
                        {
                            pendingRow[j].dotLeft.SetActive(true);
                        }
                        else
                        {
                            pendingRow[j].dotTopRight.SetActive(true);
                        }
                    }
                }
                
                horizontalItems++;
                pendingRow.Clear(); 
                isWide = !isWide; 
            }
        }
    }
    
    /// <summary>
    /// Matches the clicked item by reference, and its list index becomes the selected dungeon.
    /// </summary>
    public void OnSelectDungeons(DungeonSelectLevelItem item)
    {
        for (int i = 0; i < dungeonsInstances.Count; i++)
        {
            if (dungeonsInstances[i] == item)
            {
                Controller.selectedDungeon = i;
                dungeonsInstances[i].ToggleSelection(true);
            } 
            else
            {
                dungeonsInstances[i].ToggleSelection(false);
            }
        }
        
        UpdateSelection();

        RefreshNewDesign();
    }

    void UpdateSelection()
    {
        selectedTitle.SetText($"{GameManager.Localization.GetLocalizedValue("dungeon")} {(Controller.selectedDungeon + 1)}");
        bool isCompleted = GameManager.Data.DungeonIsCompleted(Controller.selectedBracket, Controller.selectedDungeon);
        this.isCompleted?.SetActive(isCompleted);
        
        playButton.SetInteractionState(true, 0.5f);

        int cost = Database.Config.config.ENERGY_PER_DUNGEON;
        tearsUsage.SetText($"{cost}");

        stages.SetText(Database.Dungeons.ActiveDungeon.config.dungeonsList[Controller.selectedDungeon].TotalTiles);

        bool playable = false;

        // The first dungeon is playable when its bracket is playable; any later dungeon needs the
        // one before it completed in the same bracket.
        if (Controller.selectedDungeon == 0)
        {
            playable = GameManager.Data.BracketIsPlayable(Controller.selectedBracket);
        }
        else
        {
            if (!GameManager.Data.DungeonIsCompleted(Controller.selectedBracket, Controller.selectedDungeon - 1))
            {
                playable = false;
            }
            else
            {
                playable = true;
            }
        }

        // Reward previews are rebuilt on every selection change.
        for (int i = rewardParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(rewardParent.transform.GetChild(i).gameObject);
        }

        rewardsTitle.gameObject.SetActive(SessionData.CanEnterSection("dungeon_rewards"));

        if (SessionData.CanEnterSection("dungeon_rewards"))
        {
            // Preview items with amount 0: the dungeon reward currency and the first item of the
            // egg type.
            List<Item> rewards = new List<Item>
            {
                new Item(Database.Config.config.DUNGEON_REWARDS_CURRENCY_ID.ToString(), "", 0),
                new Item(Database.Items.GetItemByType(ItemType.ZeeEgg).itemId, "", 0)
            };

            for (var i = 0; i < rewards.Count; i++)
            {
                Instantiate(Database.Items.rewardPrefab, rewardParent).Initialize(rewards[i]);
            }
        }

        // A lock takes precedence over energy: a locked dungeon shows level_locked even when
        // energy is also short.
        if (!playable)
        {
            playButton.SetInteractionState(false, 0.5f, GameManager.Localization.GetLocalizedValue("level_locked"));
        } 
        else if (!GameManager.Data.EnoughEnergy())
        {
            playButton.SetInteractionState(false, 0.5f, GameManager.Localization.GetLocalizedValue("not_enough_energy"));
        }
        else
        {
            playButton.SetInteractionState(true, 0.5f);
        }
        
        var bracket = Database.Dungeons.DungeonBrackets[Controller.selectedBracket];

        // Enemy level range across the dungeon's predefined tiles for this bracket. The tiles must
        // not be empty, because LINQ Min and Max throw on an empty sequence.
        var max =
            Database.Dungeons.ActiveDungeon.config.dungeonsList[Controller.selectedDungeon].predefinedTiles.Max(find =>
                find.bracketLevels[Controller.selectedBracket]);

        var min =
            Database.Dungeons.ActiveDungeon.config.dungeonsList[Controller.selectedDungeon].predefinedTiles.Min(find =>
                find.bracketLevels[Controller.selectedBracket]);
        
        // Tiles at levels 3, 5 and 3 give a range label from 3 to 5; if every tile shares one
        // level, only that level is shown.
        if (min == max)
        {
            enemyLevels.SetText($"{min} {GameManager.Localization.GetLocalizedValue("lvl_abbr")}");
        }
        else
        {
            enemyLevels.SetText($"{min} {GameManager.Localization.GetLocalizedValue("lvl_abbr")} - {max} {GameManager.Localization.GetLocalizedValue("lvl_abbr")}");
        }
    }

    /// <summary>
    /// Runs once per opening; _canPress is set back to true only by OnOpen.
    /// </summary>
    public void OnPlay()
    {
        if (!_canPress) return;
        
        _canPress = false;
        
        ConnectionManager.StartedToLookForDungeon?.Invoke();
        
        playButton.SetInteractionState(false, 0.5f);
        GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("looking_for_dungeon"), SystemMessages.MessageType.info);
        
        (controller as ControllerDungeonSelect).OnStartDungeonAnimations();
    }

    /// <summary>
    /// Highest valid bracket index, used for wrap-around and for clamping the saved selection.
    /// </summary>
    private int MaxBracketIndex => Database.Dungeons.DungeonBrackets.Count - 1;

    public void OnSwitchRight()
    {
        if (!_canPress) return;
        
        // Wraps around: with three brackets, going right from 2 gives 0, and going left from 0
        // gives 2 in OnSwitchLeft.
        Controller.selectedBracket = Controller.selectedBracket + 1 > MaxBracketIndex ? 0 : Controller.selectedBracket + 1;
        
        // The dungeon is reselected for the new bracket before anything that reads selectedDungeon
        // is refreshed.
        RefreshLastDungeonSelection();
        
        RefreshNewDesign();
        
        RefreshDungeons();
        
        UpdateSelection();
    }

    public void OnSwitchLeft()
    {
        if (!_canPress) return;

        Controller.selectedBracket = Controller.selectedBracket - 1 < 0 ? MaxBracketIndex : Controller.selectedBracket - 1;
        
        RefreshLastDungeonSelection();
        
        RefreshNewDesign();
        
        RefreshDungeons();
        
        UpdateSelection();
    }

    /// <summary>
    /// Selects the first dungeon not completed in the current bracket, or the last one if all are
    /// completed. With completion [done, done, open, open] it picks 2; with four completed it picks
    /// 3; an empty list leaves 0.
    /// </summary>
    private void RefreshLastDungeonSelection()
    {
        int lastSelectionIndexZero = 0;
        
        for (int i = 0; i < Database.Dungeons.ActiveDungeon.config.dungeonsList.Count; i++)
        {
            var completed = GameManager.Data.DungeonIsCompleted(Controller.selectedBracket, i);

            lastSelectionIndexZero = i;

            if (!completed)
            {
                lastSelectionIndexZero = i;
                break;
            }
        }

        Controller.selectedDungeon = lastSelectionIndexZero;
    }
}
