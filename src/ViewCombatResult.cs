/*
 * Runs the popup shown after a battle. Initialize sets the outcome title, mutes music and
 * ambience, collects each reward, copies each creature's experience from the contract onto local
 * data, sends analytics, and schedules OnPanelShown 0.75 seconds later. OnPanelShown clears old
 * rows and starts the OnPanelItemsShow coroutine. That coroutine pops each reward in turn with a
 * counting number, then fades in the summary and lists reward and creature rows. canQuit and
 * canPress stay false until that sequence ends, or are set at once on an aborted game, so OpenMain
 * and OnPlayNext do nothing before then; both leave through OnFinish, which turns off the lowpass
 * and unloads character and ability sounds.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewCombatResult : PopupView
{
    public Animator animator;
    
    public CanvasGroup GradientOver;
    public CanvasGroup rewardsText;
    public GameObject BigRewardParent;
    public Image BigRewardImage;
    public TMP_Text BigRewardText;
    public UIButton returnButton;
    public UIButton NextDungeon;

    public TMP_Text title;
    public TMP_Text rewards;
    public TMP_Text title2;
    
    public UICombatResultCreatureItem PrefabCharacter;
    public Transform characterLayoutParent;
    public UICombatResultRewardItem PrefabReward;
    public Transform rewardsLayoutParent;

    public float showTime = 1;
    public float hideTime = 0.05f;
    public float scaleUpTime = 0.25f;

    public AudioData VictoryOpenSound;
    public AudioData LooseOpenSound;
    public AudioData ItemPopSound;
    public AudioData ValueCounter;
    public AudioData ItemShowSound;
    public AudioData CharacterShowSound;
    
    /// <summary>
    /// Last whole number shown by OnValueUpdated, so the tick sound plays only when the count
    /// reaches a new integer. It is not reset between rewards.
    /// </summary>
    private int lastValue = 0;
    /// <summary>
    /// Both flags gate OpenMain and OnPlayNext. They turn true only at the end of OnPanelItemsShow
    /// or on an aborted game, and the first accepted press clears canPress so any further press is
    /// ignored.
    /// </summary>
    private bool canQuit = false;
    private bool canPress = false;
    
    [SerializeField] private GameResultContract _contract;

    public void Initialize(GameResultContract contract)
    {
        // Reset first so a reused popup blocks exit until the new sequence finishes. With a null
        // contract the method returns with both flags still false, so the exit handlers do
        // nothing.
        canQuit = false;
        canPress = false;

        _contract = contract;

        if (_contract == null)
        {
            title.SetText("Replay completed!");
            return;
        }

        // Kept hidden until the end of OnPanelItemsShow decides whether a next dungeon can be
        // offered.
        NextDungeon.gameObject.SetActive(false);
        
        GameManager.Audio.EnableLowpass(true);
        
        bool won = contract.didWin;

        // Dungeon completion is reported to the connection only for a won dungeon run, before any
        // UI work.
        if (won && SessionData.playContext.isDungeon)
        {
            GameManager.Connection.CompleteDungeon(SessionData.playContext.bracketIndex, SessionData.playContext.dungeonIndex);
        }

        if (contract.gameAborted)
        {
            title.text = title2.text = GameManager.Localization.GetLocalizedValue("game_aborted");
        }
        else
        {
            title.text = title2.text = won ? GameManager.Localization.GetLocalizedValue("victory") : 
                GameManager.Localization.GetLocalizedValue("defeat");
        }
        
        GradientOver.gameObject.SetActive(false);
        BigRewardParent.SetActive(false);
        rewardsText.gameObject.SetActive(false);
        returnButton.gameObject.SetActive(false);
        
        
        if (won)
        {
            VictoryOpenSound?.Play();
        }
        else
        {
            LooseOpenSound?.Play();
        }

        if (!SessionData.playContext.isDungeon)
        {
            if (won)
            {
                rewards.SetText(GameManager.Localization.GetLocalizedValue("rewards") + ":");
            }
            else
            {
                rewards.SetText(GameManager.Localization.GetLocalizedValue("you_lost") + ":");
            }
        }
        else
        {
            rewards.SetText(GameManager.Localization.GetLocalizedValue("rewards") + ":");
        }
        
        // Music and ambience go silent here and are handed to SetSourceVolumeFade once the big
        // reward pops have finished.
        GameManager.Audio.BackgroundMusic.SetSourceVolume(0);
        GameManager.Audio.Ambience.SetSourceVolume(0);
        
        // Rebind resets the animator so the opening animation plays from its start on every
        // Initialize.
        animator.Rebind();
        
        // An aborted game skips reward collection, experience updates, analytics and the reward
        // animation, and allows exit right away.
        if (contract.gameAborted)
        {
            returnButton.gameObject.SetActive(true);
            
            canQuit = true;
            canPress = true;
            
            return;
        }

        // Scheduled before the rewards are collected. OnPanelShown runs 0.75 s later and reads
        // _contract, so the contract must stay assigned until the sequence ends.
        LeanTween.delayedCall(0.75f, OnPanelShown);
        
        for (int i = 0; i < _contract.rewards.Count; i++)
        {
            // Each reward is collected once, here, with a source tag (dungeon or multiplayer) and
            // an outcome tag; OnPanelItemsShow only displays them.
            _contract.rewards[i].Collect(SessionData.playContext.isDungeon ? "dungeon_reward" : "multiplayer_reward", won ? "victory" : "defeat");
        }

        int expGained = 0;
        // Experience is synced only while a combat manager exists; otherwise expGained stays 0 in
        // the analytics event.
        if (CombatManager.Instance != null)
        {
            for (int i = 0; i < _contract.creatures.Count; i++)
            {
                GameResultCreature creature = _contract.creatures[i];

                CreatureMetadata zee = GameManager.Data.GetCreatureById(creature.id);

                if (zee != null)
                {
                    int gainedExp = creature?.expGained ?? 0;
                    
                    // Captured before the experience is overwritten, so the upgrade notification
                    // fires only when this battle newly makes the creature ready to level.
                    bool wasLevelUnlocked = zee.HasNotReachedMaxLevel && zee.EnoughExperienceToLevelUp;
                    
                    // The contract's experience replaces the local value rather than being added
                    // to it; expGained only feeds the analytics total.
                    zee.experience = creature.experience;
                    expGained += gainedExp;

                    // Capped at the level target. With target 100, an old value of 80 and a new
                    // value of 120, experience becomes 100. The creature was not ready to level
                    // before and is now, so one upgrade_zee notification is queued for it.
                    if (zee.experience >= zee.TargetExperience)
                    {
                        zee.experience = zee.TargetExperience;
                    }
                    
                    if (zee.HasNotReachedMaxLevel && zee.EnoughExperienceToLevelUp && !wasLevelUnlocked)
                    {
                        NotificationRegistry.Instance.AddToSequence("upgrade_zee", 1, 1, zee.id);
                    }
                }
            }
        }
        
        if (SessionData.playContext.isDungeon)
        {
            GameAnalytics.NewDesignEvent("exp_gained_from_dungeon", expGained);
            
            // Fraction of the dungeon's tiles cleared: the stages before the current one, plus the
            // current one on a win. Winning on stage 3 of 5 gives (2 + 1) / 5 = 0.6, sent as 60;
            // losing there gives 40. A missing combat manager counts as stage 1.
            float progress = (float)(((CombatManager.Instance?.Stage ?? 1) - 1) + (won ? 1 : 0)) / Database.Dungeons.ActiveDungeon.config.dungeonsList[SessionData.playContext.dungeonIndex].TotalTiles;
            // Bracket and dungeon indexes are zero-based, so they are shifted by one for the event
            // names.
            string bracket = $"difficulty_{SessionData.playContext.bracketIndex + 1}";
            string dungeon = $"dungeon_{SessionData.playContext.dungeonIndex + 1}";
            
            if (won)
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, bracket, dungeon, (int)(progress * 100));
            }
            else
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, bracket, dungeon, (int)(progress * 100));
            }
        }
        else
        {
            GameAnalytics.NewDesignEvent("exp_gained_from_multiplayer", expGained);
        }
    }

    private void OnPanelShown()
    {
        // Removes reward and creature rows left from a previous showing before new ones are
        // created.
        for (int i = rewardsLayoutParent.childCount - 1; i >= 0; i--)
        {
            Destroy(rewardsLayoutParent.GetChild(i).gameObject);
        }
        
        for (int i = characterLayoutParent.childCount - 1; i >= 0; i--)
        {
            Destroy(characterLayoutParent.GetChild(i).gameObject);
        }
        
        StartCoroutine(OnPanelItemsShow());
    }
    
    
    /// <summary>
    /// Tweens a float from 0 to value over time with sine easing and feeds each step to
    /// OnValueUpdated.
    /// </summary>
    void CountTo(int value, float time)
    {
        LeanTween.value(gameObject, OnValueUpdated, 0, value, time).setEaseInOutSine();
    }
    
    void OnValueUpdated(float value)
    {
        // The cast truncates, so 12.7 shows as +12. Zero shows with no sign, even though the text
        // was first set to +0.
        string plusSign = value > 0 ? "+" : "";
        
        BigRewardText.SetText($"{plusSign}{(int)value}");

        if (lastValue != (int)value)
        {
            ValueCounter?.Play();
            lastValue = (int)value;
        }
    }
    
    /// <summary>
    /// With the defaults (showTime 1, scaleUpTime 0.25, hideTime 0.05), each reward scales in over
    /// 0.25 s, counts up over 0.75 s, stays visible for 1.25 s and then hides for 0.05 s. Three
    /// rewards therefore take 3.9 s before the summary appears.
    /// </summary>
    private IEnumerator OnPanelItemsShow()
    {
        for (int i = 0; i < _contract.rewards.Count; i++)
        {
            ItemData itemdata = Database.Items.GetItemById(_contract.rewards[i].itemId);
            
            BigRewardImage.sprite = itemdata.Icon;
            BigRewardText.SetText("+0");
            BigRewardParent.gameObject.SetActive(true);
            // Starting from scale zero lets the ease-out-back tween pop the reward in,
            // overshooting slightly before it settles.
            BigRewardParent.transform.localScale = Vector3.zero;
            LeanTween.scale(BigRewardParent, Vector3.one, scaleUpTime).setEaseOutBack();
            ItemPopSound?.Play();
            CountTo(_contract.rewards[i].amount, showTime / 2f + scaleUpTime);

            yield return new WaitForSeconds(showTime + scaleUpTime);

            BigRewardParent.gameObject.SetActive(false);

            yield return new WaitForSeconds(hideTime);
        }
        
        GradientOver.gameObject.SetActive(true);
        rewardsText.gameObject.SetActive(true);
        // Alpha is zeroed before the 0.5 s fades, and the wait below matches that length, so the
        // rows appear only after the fade.
        GradientOver.alpha = 0;
        rewardsText.alpha = 0;
        LeanTween.alphaCanvas(GradientOver, 1, 0.5f);
        LeanTween.alphaCanvas(rewardsText, 1, 0.5f);
        
        GameManager.Audio.BackgroundMusic.SetSourceVolumeFade();
        GameManager.Audio.Ambience.SetSourceVolumeFade();

        yield return new WaitForSeconds(0.5f);

        var victory = _contract == null || _contract.didWin;
        
        for (int i = 0; i < _contract.rewards.Count; i++)
        {
            UICombatResultRewardItem instance = Instantiate(PrefabReward, rewardsLayoutParent);
            
            instance.Initialize(_contract.rewards[i]);
            ItemShowSound?.Play();
            yield return new WaitForSeconds(0.15f);
        }
        
        // Creature rows use the same lookup filter as Initialize, so creatures missing from local
        // data get no row. Each row receives the experience gained from the contract.
        for (int i = 0; i < _contract.creatures.Count; i++)
        {
            GameResultCreature creature = _contract.creatures[i];
            
            CreatureMetadata zee = GameManager.Data.GetCreatureById(creature.id);
            
            if (zee != null)
            {
                UICombatResultCreatureItem instance = Instantiate(PrefabCharacter, characterLayoutParent);

                instance.Initialize(zee, creature?.expGained ?? 0);
                CharacterShowSound?.Play();
                yield return new WaitForSeconds(0.15f);
            }
        }
        
        returnButton.gameObject.SetActive(true);

        canQuit = true;
        canPress = true;

        // NextDungeon is offered only when all of these hold: the player won, has enough energy, a
        // combat manager exists, the run is a dungeon, and a later dungeon is in the list. With
        // five dungeons, index 4 never shows it. If energy is short, the button stays hidden from
        // Initialize.
        if (!victory)
        {
            NextDungeon.gameObject.SetActive(false);
            yield break;
        }
        
        if (!GameManager.Data.EnoughEnergy())
        {
            yield break;
        }

        if (CombatManager.Instance == null)
        {
            NextDungeon.gameObject.SetActive(false);
            yield break;
        }
        
        var playContext = SessionData.playContext;
        
        if (playContext.isDungeon && playContext.dungeonIndex < Database.Dungeons.ActiveDungeon.config.dungeonsList.Count - 1)
        {
            NextDungeon.gameObject.SetActive(true);
        }
        else
        {
            NextDungeon.gameObject.SetActive(false);
        }
    }
    
    public void OpenMain()
    {
        if (!canQuit) return;
        if (!canPress) return;

        canPress = false;
        
        // The lobby load is requested first; OnFinish then clears the lowpass and unloads battle
        // audio.
        GameManager.Connection.RequestLoadMainLobby();

        OnFinish();
    }

    private void OnFinish()
    {
        GameManager.Audio.EnableLowpass(false);
        
        UnloadAudio();
    }
    
    public void OnForcePlayNext()
    {
        
    }
    
    /// <summary>
    /// Starts the next dungeon in the same bracket. The button is enabled only when dungeonIndex +
    /// 1 is still inside the dungeon list. Audio is released and the room unset before the request.
    /// </summary>
    public void OnPlayNext()
    {
        if (!canQuit) return;
        if (!canPress) return;

        canPress = false;
        
        OnFinish();
        CombatManager.Instance.UnsetRoom();

        PlayContext context = SessionData.playContext;
        GameManager.Connection.Battle.PlayDungeon(context.bracketIndex, context.dungeonIndex + 1);
    }
    
    /// <summary>
    /// Calls UnloadAll on every non-null sound slot of every character, and on both sounds of each
    /// ability effect entry. Abilities without an effect map are skipped.
    /// </summary>
    void UnloadAudio()
    {
        for (int i = 0; i < Database.Characters.characters.Count; i++)
        {
            ZeeData zeeData = Database.Characters.characters[i];

            if (zeeData.OnHit != null)
            {
                zeeData.OnHit.UnloadAll();
            }

            if (zeeData.OnDeath != null)
            {
                zeeData.OnDeath.UnloadAll();
            }

            if (zeeData.OnRun != null)
            {
                zeeData.OnRun.UnloadAll();
            }

            if (zeeData.OnSelect != null)
            {
                zeeData.OnSelect.UnloadAll();
            }
        }
        
        foreach (var action in Database.Characters.Abilities)
        {
            if (action?.abilityEffects != null)
            {
                foreach (var effect in action.abilityEffects.Values)
                {
                    foreach (var effectItem in effect.FxList)
                    {
                        effectItem.EffectSound?.UnloadAll();
                        effectItem.OnHitSound?.UnloadAll();
                    }
                }
            }
        }
    }
}
