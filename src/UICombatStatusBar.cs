/*
 * Status bar that follows one creature in combat. Init binds it to a controller and the creature's
 * shared game data, picks the normal or boss design, sets size and scale, and shows the server
 * hitpoints instantly; Update then keeps it pinned to the creature's screen position every frame.
 * Floating damage or text messages pass through a queue, so a new one is spawned at most every
 * 0.35 seconds. Hitpoint changes are animated through a tween that hides the bar when hitpoints
 * reach zero, and stage-change events subscribed while enabled also fade the bar out and in. Init
 * must run before the message, hitpoint or visibility methods, which read GameData and Design.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICombatStatusBar : MonoBehaviour
{
    /// <summary>
    /// Damage messages use damage, colorId and colorGroup; text messages use message and colorId.
    /// </summary>
    [System.Serializable]
    public class PendingMessage
    {
        public string message;
        public string colorId;
        public string colorGroup;
        public bool isDamage;
        public int damage;
    }

    public CombatStatusBarDesign normalDesign;
    public CombatStatusBarDesign bossDesign;

    /// <summary>
    /// Bar widths for the player's team and the opposing team; Init uses them for the bar width and
    /// for the opposing team's effect holder offset.
    /// </summary>
    public float ownWidth = 200f;
    public float opponentWidth = 150f;

    public RectTransform effectHolder;
    public Vector3 normalEffectHolderPosition;
    public Vector3 bossEffectHolderPosition;

    /// <summary>
    /// The queue and flag together allow at most one message to be spawned per 0.35 second window.
    /// </summary>
    private Queue<PendingMessage> pendingMessages;
    private bool isShowingMessage = false;

    public GameObject expFlyTarget;
    public CanvasGroup fadeoutObj;
    
    public RectTransform Rect { get; private set; }
    public CombatCreatureController CreatureController { get; private set; }
    public CreatureMetadata Data { get; private set; }
    public CreatureGameData GameData { get; private set; }
    public int Hitpoints
    {
        // Hitpoints is stored on the shared CreatureGameData, so any other reader of
        // LocalHitpoints sees what this bar writes, and it cannot be used before Init.
        get => GameData.LocalHitpoints;
        set => GameData.LocalHitpoints = value;
    }
    public int MaxHitpoints { get; private set; }

    public GameObject AllVisualsParent;
    public Image typeBanner;

    public UIEffectVisualContainer Effects;

    public GameObject DamageTextPivot;
    public GameObject DamageTextPivotBoss;
    public UIArrow Selection;
    public UIArrow SelectionBoss;
    public CombatStatusBarDesign Design => GameData.IsBoss ? bossDesign : normalDesign;
    public GameObject DamageTextPlace => GameData.IsBoss ? DamageTextPivotBoss : DamageTextPivot;
    public GameObject DamageTextPrefab;
    /// <summary>
    /// Null means no visibility has been applied yet, so the first ToggleVisibility call is never
    /// skipped.
    /// </summary>
    private bool? _isVisible = null;

    void Awake()
    {
        Rect = GetComponent<RectTransform>();
        pendingMessages = new Queue<PendingMessage>();
    }

    void OnEnable()
    {
        CombatManager.RoundStarted += OnRoundStarted;
        CombatManager.AnimationPhaseStarted += OnAnimationsStarted;
        CombatManager.MoveToNextStageStarted += MoveToNextStageStarted;
        CombatManager.MoveToNextStageEnded += MoveToNextStageEnded;
    }

    void OnDisable()
    {
        CombatManager.RoundStarted -= OnRoundStarted;
        CombatManager.AnimationPhaseStarted -= OnAnimationsStarted;
        CombatManager.MoveToNextStageStarted -= MoveToNextStageStarted;
        CombatManager.MoveToNextStageEnded -= MoveToNextStageEnded;
    }

    void Update()
    {
        if (CreatureController == null || CreatureController.transform == null)
            return;

        // TeamA bars follow the controller's transform; other bars follow the body 4 units above
        // it when a body exists.
        var pos = (CreatureController.Body == null || GameData.Team == TeamType.TeamA) ? CreatureController.transform.position : CreatureController.Body.transform.position + new Vector3(0, 4, 0);
        // Dividing by the root canvas scale turns screen pixels into canvas units: with a root
        // scale of 2, a screen x of 800 becomes 400.
        var canvasPos = (CombatManager.Instance.mainCamera.camera.WorldToScreenPoint(pos) / UICombat.Instance.RootRect.localScale.x);
        // A dungeon boss on TeamB gets a fixed spot centred horizontally and 195 units below the
        // top of the root canvas, whatever the creature's position.
        if (CombatManager.Instance.IsDungeon && GameData.Team == TeamType.TeamB && Data.IsBoss)
        {
            Vector2 rootCanvasSize = UICombat.Instance.RootRect.sizeDelta;
            canvasPos = new Vector3(rootCanvasSize.x / 2f, rootCanvasSize.y - 195f, 0);
        }
        else if (GameData.Team == TeamType.TeamA)
        {
            // Bars of the player's team sit 190 units below the creature.
            canvasPos.y -= 190f;
        }
        else
        {
            // Opposing bars alternate by StatusBarIndex, with even indexes 75 units up and odd
            // ones 75 units down, so neighbouring indexes are staggered.
            if (CreatureController.StatusBarIndex % 2 == 0)
            {
                canvasPos.y += 75f;
            }
            else
            {
                canvasPos.y -= 75f;
            }
        }
        
        // The position is written only when it changed.
        if(Rect.anchoredPosition.x != canvasPos.x || Rect.anchoredPosition.y != canvasPos.y)
            Rect.anchoredPosition = canvasPos;
    }

    public Vector2 GetDamageTextCanvasPosition()
    {
        return Rect.localPosition;
    }

    public void InstantiateNewMessage(PendingMessage msg)
    {
        if (isShowingMessage)
        {
            pendingMessages.Enqueue(msg);
        }
        else
        {
            ShowMessage(msg);
        }
    }

    /// <summary>
    /// Called from the delayed call started in ShowMessage; it reopens the slot and shows the next
    /// queued message, if any.
    /// </summary>
    private void OnMessageFinished()
    {
        isShowingMessage = false;
        ProcessPendingMessages();
    }

    /**
     * Show next enqueued messages
     */
    public void ProcessPendingMessages()
    {
        if (pendingMessages.Count > 0)
        {
            PendingMessage pendingMessage = pendingMessages.Dequeue();
            ShowMessage(pendingMessage);
        }
    }

    /**
     * Test message
     */
    public void TestMessage()
    {
        InstantiateNewMessage(new PendingMessage()
        {
            message = "testttt!", 
            isDamage = false, 
            colorId = "kill"
            
        });
    }
    
    /**
     * Test damage
     */
    public void TestMessage2()
    {
        InstantiateNewMessage(new PendingMessage()
        {
            damage = 1000,
            isDamage = true,
            colorId = "defaultDamage",
            colorGroup = "type"
        });
    }

    private void ShowMessage(PendingMessage msg)
    {
        // Damage texts are parented to the shared hitpoint slider parent, not to this bar, so they
        // are not moved or faded along with the bar.
        DamageText damageText = Instantiate(DamageTextPrefab.GetComponent<DamageText>(), UICombat.Instance.hitpointSliderParent);
        // Offset from the bar's local position: 216 units below it for bosses and 80 units above
        // it otherwise.
        damageText.GetComponent<RectTransform>().anchoredPosition = GetDamageTextCanvasPosition() + (GameData.IsBoss ? new Vector2(0f, -216f) : new Vector2(0f, 80f));

        if (msg.isDamage)
        {
            damageText.Show(msg.damage, msg.colorId, msg.colorGroup);
        }
        else
        {
            damageText.ShowText(msg.message, msg.colorId);
        }
        
        
        // For example, three messages sent at once appear at 0, 0.35 and 0.7 seconds.
        isShowingMessage = true;
        LeanTween.delayedCall(0.35f, OnMessageFinished);
    }

    private void MoveToNextStageStarted()
    {
        ToggleVisibility(false, true);
    }

    private void MoveToNextStageEnded()
    {
        ToggleVisibility(true, true);
    }

    void OnAnimationsStarted()
    {
    }

    void OnRoundStarted()
    {
        RefreshOrderNumber();
    }

    public void Init(CreatureMetadata data, CombatCreatureController creatureCtrl)
    {
        // Resetting the flag lets the first message after a new Init show at once.
        isShowingMessage = false;

        CreatureController = creatureCtrl;
        Data = data;
        // GameData is the shared combat entry looked up by the metadata id, and most later reads
        // go through it.
        GameData = CombatManager.GetCreatureById(Data.id);

        

        if (Data.IsBoss)
        {
            normalDesign.gameObject.SetActive(false);
            bossDesign.gameObject.SetActive(true);
            effectHolder.anchoredPosition = bossEffectHolderPosition;
        }
        else
        {
            normalDesign.gameObject.SetActive(true);
            bossDesign.gameObject.SetActive(false);
            Vector3 holderPosition = normalEffectHolderPosition;

            // Opposing bars are narrower, so their effect holder moves right by half the width
            // difference: with 200 and 150 that is 25 units.
            if (CreatureController.GameData.Team == TeamType.TeamB)
            {
                holderPosition.x += (ownWidth - opponentWidth) / 2;
            }

            effectHolder.anchoredPosition = holderPosition;
        }

        Design.levelText.SetText($"{Data.level}", true);
        typeBanner.sprite = data.CharacterTypeData.banner;
        // The maximum comes from the metadata, while the current value comes from the server data
        // of the game entry.
        MaxHitpoints = data.GetHitpoints(null);
        // Instant mode stores the server value and shows it without the animation.
        SetHitpoints((int)GameData.ServerData.hp, true);
        
        Selection.gameObject.SetActive(false);
        SelectionBoss.gameObject.SetActive(false);

        // Bosses show both generation markers regardless of their evolution value.
        Design.gen2.SetActive(data.evolution == 2 || GameData.IsBoss);
        Design.gen3.SetActive(data.evolution == 3 || GameData.IsBoss);
        
        Design.debugText.gameObject.SetActive(SessionData.debugTexts);
        Design.debugText.SetText("Id: " + GameData.ServerData.id, true);
        // Hides the bar without animation; on the first Init this always applies because
        // _isVisible is still null.
        ToggleVisibility(false);

        // The experience bar's parent is shown only for the player's team.
        Design.XpFillbar.transform.parent.gameObject.SetActive(GameData.Team == TeamType.TeamA);
        RefreshExp();
        
        // In dungeons, a TeamB boss bar is scaled by 1.8 and given ownWidth plus 100 (300 with the
        // defaults); every other bar uses scale 1 and the width for its team.
        if (CombatManager.Instance.IsDungeon)
        {
            Vector2 size = GetComponent<RectTransform>().sizeDelta;
            CreatureGameData creature = CombatManager.GetCreatureById(data.id);
            size.x = creature.Team == TeamType.TeamA ? ownWidth : opponentWidth;

            if (creature.Team == TeamType.TeamA)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
            else
            {
                if (GameData.Team == TeamType.TeamB && Data.IsBoss)
                {
                    transform.localScale = new Vector3(1.8f, 1.8f, 1.8f);
                    size.x = ownWidth + 100f;
                }
                else
                {
                    transform.localScale = new Vector3(1f, 1f, 1f);
                }
            }

            GetComponent<RectTransform>().sizeDelta = size;
        }
        else
        {
            Vector2 size = GetComponent<RectTransform>().sizeDelta;
            CreatureGameData creature = CombatManager.GetCreatureById(data.id);
            size.x = creature.Team == TeamType.TeamA ? ownWidth : opponentWidth;
            GetComponent<RectTransform>().sizeDelta = size;

            transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// The fill is (experience + receivedExperience) / TargetExperience: 40 plus 20 of 120 gives
    /// 0.5.
    /// </summary>
    public void RefreshExp(bool animated = false)
    {
        if(animated)
            Design.XpFillbar.fillAmount = (1f / Data.TargetExperience) * (Data.experience + GameData.receivedExperience);
        else
            Design.XpFillbar.fillAmount = (1f / Data.TargetExperience) * (Data.experience + GameData.receivedExperience);
    }

    public void RefreshOrderNumber()
    {
    }

    /// <summary>
    /// Restarts the selection arrow for this creature: earlier tweens are cancelled, the arrow's
    /// child is reset, and a 0.5 second ping-pong scales it to 1.1 and moves it down 50 units.
    /// Player-team arrows are raised by 200, so their child loops between y 200 and 150. The arrow
    /// colour comes from the attacker's character type and this creature's character type.
    /// </summary>
    public void SetForActionSelection(CreatureGameData attacker)
    {
        LeanTween.cancel(Selection.gameObject);
        LeanTween.cancel(SelectionBoss.gameObject);
        
        if (Data.IsBoss)
        {
            
            GameObject boss = SelectionBoss.transform.GetChild(0).gameObject;
            LeanTween.cancel(boss);
            
            boss.transform.localScale = Vector3.one;
            boss.transform.localPosition = Vector3.zero;
            LeanTween.scale(boss, new Vector3(1.1f, 1.1f, 1.1f), .5f).setLoopPingPong();
            LeanTween.moveLocalY(boss, -50, .5f).setLoopPingPong();
                
            SelectionBoss.gameObject.SetActive(true);
            SelectionBoss.SetColor(attacker.Metadata.CharacterTypeData, Data.CharacterTypeData);
        }
        else
        {
            var addY = (GameData.Team == TeamType.TeamA) ? 200 : 0;
            GameObject visual = Selection.transform.GetChild(0).gameObject;
                LeanTween.cancel(visual);
                
                visual.transform.localScale = Vector3.one;
                visual.transform.localPosition = new Vector3(0, addY, 0);
                LeanTween.scale(visual, new Vector3(1.1f, 1.1f, 1.1f), .5f).setLoopPingPong();
                LeanTween.moveLocalY(visual, -50 + addY, .5f).setLoopPingPong();
            
            Selection.gameObject.SetActive(true);
            Selection.SetColor(attacker.Metadata.CharacterTypeData, Data.CharacterTypeData);
        }
    }

    public void HideActionSelect()
    {
        LeanTween.cancel(Selection.gameObject);
        LeanTween.cancel(SelectionBoss.gameObject);
        Selection.gameObject.SetActive(false);
        SelectionBoss.gameObject.SetActive(false);
    }

    /// <summary>
    /// Calls that repeat the current state return early. The state is recorded before the
    /// fadeoutObj check, so a later call with the same state is skipped even if nothing was shown.
    /// </summary>
    public void ToggleVisibility(bool state, bool animated = false)
    {
        if(_isVisible != null && state == _isVisible)
            return;

        _isVisible = state;

        var animationTime = 0.33f;

        if(fadeoutObj == null || fadeoutObj.gameObject == null)
            return;
        
        // A running fade is cancelled first so that a show and a hide cannot tween the same object
        // at once.
        if(LeanTween.isTweening(fadeoutObj.gameObject))
            LeanTween.cancel(fadeoutObj.gameObject);
        
        if (animated)
        {
            if (state)
            {
                // Showing starts transparent and 50 units up, then slides down to 0 and fades in
                // over 0.33 seconds; hiding reverses this.
                fadeoutObj.alpha = 0;
                var rect = fadeoutObj.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(0, 50f);
                LeanTween.moveY(rect, 0f, animationTime).setEaseInSine();
                LeanTween.alphaCanvas(fadeoutObj, 1, animationTime).setEaseInQuad();
            }
            else
            {
                LeanTween.moveY(fadeoutObj.GetComponent<RectTransform>(), 50f, animationTime).setEaseInBack();
                LeanTween.alphaCanvas(fadeoutObj, 0, animationTime).setOnComplete(() => { }).setEaseInQuad();
            }
        }
        else
        {
            // Without animation the bar snaps to its resting position and to full or zero alpha.
            fadeoutObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f,0);
            fadeoutObj.alpha = state ? 1 : 0;
        }
    }

    /// <summary>
    /// Instant mode writes the value and redraws it at once. Otherwise a 0.5 second tween runs from
    /// the old fraction to the new one, and Hitpoints is updated right after the tween starts, so
    /// the completion callback reads the new value. For example, with a maximum of 200, going from
    /// 150 to 50 tweens from 0.75 to 0.25 and shows 100/200 halfway. An equal value starts no tween
    /// but is still stored.
    /// </summary>
    public void SetHitpoints(int hitpoints, bool instant = false)
    {
        if (instant)
        {
            Hitpoints = hitpoints;
            SetHitpointText(Hitpoints);
            return;
        }
        
        var fromPercent = (1f / this.MaxHitpoints) * this.Hitpoints;
        var toPercent = (1f / this.MaxHitpoints) * hitpoints;

        if (hitpoints != this.Hitpoints)
        {
            LeanTween.value(gameObject, (float f) =>
            {
                DoHitpointAnimation(f);
            }, fromPercent, toPercent, 0.5f).setOnComplete(() =>
            {
                this.SetHitpointText(this.Hitpoints);

                if (this.Hitpoints <= 0)
                {
                    ToggleVisibility(false, true);
                }
            });
        }

        this.Hitpoints = hitpoints;
    }

    private void DoHitpointAnimation(float t)
    {
        // The fraction is truncated back to whole hitpoints: 200 times 0.333 shows 66.
        int value = (int)(this.MaxHitpoints * t);
        SetHitpointText(value);
    }

    private void SetHitpointText(int hitpoints)
    {
        // The fill colour comes from the fraction: above 0.8 "healthbarFull", below 0.35
        // "healthbarEmpty", otherwise "healthbarMiddle", so 120 of 200 (0.6) uses the middle
        // colour. Bosses always use "healthbarEmpty".
        float percent = (float)hitpoints / this.MaxHitpoints;
        Design.slider.value = percent;
        Design.amount.text = $"{hitpoints}/{this.MaxHitpoints}";

        var c = GameData.IsBoss
            ? Database.Colors.ingameDamageMessages.GetColor("healthbarEmpty")
            : percent > 0.8f ? Database.Colors.ingameDamageMessages.GetColor("healthbarFull") : percent < 0.35f ? Database.Colors.ingameDamageMessages.GetColor("healthbarEmpty") : Database.Colors.ingameDamageMessages.GetColor("healthbarMiddle");
        
        Design.slider.fillRect.GetComponent<Image>().color = c;
    }

    public void OnClick()
    {
        // Clicks are ignored while the combat UI is locked; otherwise this creature's id is passed
        // on as the selected target.
        if (UICombat.Instance.UIIsLocked)
            return;

        CombatManager.Instance.combatActionManager.OnWorldTargetSelected(GameData.Id);
    }
}
