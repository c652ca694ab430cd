/*
 * Drives one creature on the combat field. Init sets the creature's game data and camera, starts
 * the body load in the base class, registers a status bar once the body exists, and resizes the
 * pick collider by team and boss flag. Server-side effect additions are not applied when they
 * arrive: they are queued as closures and applied only when CheckState or ProcessActionResult
 * flushes the queue, so icons and taunt or stun flags change with the visible hit. InvokeAction
 * groups an action's results by effect id and either launches a VFX per group or passes each
 * result straight to the target's ProcessActionResult. Round, turn and selection events reset
 * indicators and status bar visibility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CombatCreatureController : CreatureController
{
    public GameObject targetIndicator;
    public GameObject executorIndicator;
    public GameObject SelectionObj;
    /// <summary>
    /// Effects are removed from it one at a time by effect id when the server drops an effect, and
    /// all at once when the death animation starts.
    /// </summary>
    public ActiveEffectsController ActiveEffects;
    
    public Vector3 OffsetPosition { get; set; }
    /// <summary>
    /// Set by Select and cleared by Deselect.
    /// </summary>
    public bool IsMarkedForSelection { get; set; }

    /// <summary>
    /// Pick collider. Select and SelectOnlyContainer enable it and Deselect disables it. Init
    /// resizes it from originalSize, so Awake must run before Init.
    /// </summary>
    private BoxCollider _collider;

    private UICombatStatusBar _statusBar;

    /// <summary>
    /// Collider size as authored, read once in Awake, so each resize in Init starts from the
    /// authored size and repeated Init calls do not compound.
    /// </summary>
    private Vector3 originalSize;

    /// <summary>
    /// Camera that SetSize measures distance to. Init or CustomInit sets it, and until then SetSize
    /// does nothing.
    /// </summary>
    private Camera lastCamera;

    public UICombatStatusBar Statusbar => _statusBar;

    /// <summary>
    /// Closures queued by OnEffectAdded. ApplyPendingEffects runs them in order and then empties
    /// the list.
    /// </summary>
    private List<Action> _pendingEffectAdditions = new List<Action>();

    private int _statusbarIndex = 0;

    private void Awake()
    {
        _collider = GetComponent<BoxCollider>();
        originalSize = _collider.size;
    }

    private void OnEnable()
    {
        // These are static members reached through the type name, so a disabled or destroyed
        // creature would keep receiving callbacks if OnDisable did not unsubscribe the same
        // handlers.
        CombatManager.RoundStarted += OnRoundStarted;
        CombatManager.TurnStarted += OnTurnStarted;
        UICombat.TargetSelected += OnTargetAssigned;
        UICombat.TargetUpdated += OnTargetAssigned;
        CombatManager.AnimationPhaseStarted += AnimationPhaseStarted;
    }

    private void OnDisable()
    {
        CombatManager.RoundStarted -= OnRoundStarted;
        CombatManager.TurnStarted -= OnTurnStarted;
        UICombat.TargetSelected -= OnTargetAssigned;
        UICombat.TargetUpdated -= OnTargetAssigned;
        CombatManager.AnimationPhaseStarted -= AnimationPhaseStarted;
    }

    protected override void OnDestroy()
    {
        // The bar comes from UICombat.RegisterHitpointSilder, so it is destroyed here with the
        // creature. It is still null if the creature goes away before the body loaded and the
        // coroutine registered it.
        if (_statusBar != null) Destroy(_statusBar.gameObject);
        base.OnDestroy();
    }

    /// <summary>
    /// Needs the status bar, which exists only after CreateHitpointBar has run.
    /// </summary>
    public void Select(CreatureGameData creatureGameData)
    {
        IsMarkedForSelection = true;
        _collider.enabled = true;
        _statusBar.SetForActionSelection(creatureGameData);
    }
    
    /// <summary>
    /// Makes the creature clickable without setting the selection flag or changing the status bar.
    /// </summary>
    public void SelectOnlyContainer()
    {
        _collider.enabled = true;
    }

    public void Deselect()
    {
        IsMarkedForSelection = false;
        // Unity's overloaded equality makes a destroyed controller compare equal to null, so
        // Deselect can still be called on one without touching its destroyed components.
        if (this != null && _collider != null) _collider.enabled = false;
        if (this != null && _statusBar != null) _statusBar.HideActionSelect();
    }

    public int StatusBarIndex => _statusbarIndex;

    /// <summary>
    /// GameData is set before base.Init because OnAssetLoaded reads it: this class checks
    /// LocalHitpoints and the base class checks Team. lastCamera is set before PostInit calls
    /// SetSize.
    /// </summary>
    public override void Init(CreatureMetadata data, string skin, int statusbarIndex)
    {
        _statusbarIndex = statusbarIndex;
        GameData = CombatManager.GetCreatureById(data.id);
        lastCamera = CombatManager.Instance.mainCamera.camera;
        base.Init(data, skin, statusbarIndex);
        // Runs as a coroutine because the status bar can only be registered once Body exists.
        StartCoroutine(CreateHitpointBar(data));
        SetExecutorParticleSize(data, executorIndicator);

        if (GameData.Team == TeamType.TeamA)
        {
            // A TeamA creature gets a collider of half height. The centre is then set to half the
            // new height, so the box rests on local y 0. For example, an authored height of 4
            // gives height 2 and centre 1, spanning 0 to 2.
            _collider.size = new Vector3(originalSize.x, originalSize.y / 2, originalSize.z);
            _collider.center = new Vector3(_collider.center.x, _collider.size.y / 2, _collider.center.z);
        }
        else
        {
            if (data.IsBoss)
            {
                // A boss on the other team gets double width and depth and a fixed height of 13,
                // with centre 6.5, so the box spans 0 to 13. A non-boss on that team keeps its
                // current collider.
                _collider.size = new Vector3(originalSize.x*2, 13, originalSize.z*2);
                _collider.center = new Vector3(_collider.center.x, _collider.size.y / 2, _collider.center.z);
            }
        }

        PostInit();
    }

    protected override void OnAssetLoaded(AsyncOperationHandle handle)
    {
        base.OnAssetLoaded(handle);
        // A creature whose body arrives while its local hitpoints are already zero or less goes
        // straight to the dead pose. With GameData null, the lifted comparison is false and
        // nothing happens.
        if (GameData?.LocalHitpoints <= 0)
        {
            Body.InstantDie();
        }
    }

    /// <summary>
    /// Builds local game data with no server data and no skin, so PostInit subscribes to nothing.
    /// No status bar is registered and the collider is not resized.
    /// </summary>
    public void CustomInit(CreatureMetadata data, TeamType team, Camera cam)
    {
        lastCamera = cam;
        GameData = new CreatureGameData(data.id, team, data, null, null);
        base.Init(data, "", 0);
        PostInit();
    }

    private void PostInit()
    {
        // If the body is not loaded yet, SetSize returns early and Update applies the scale later.
        SetSize();
        PreloadAudio();

        // Only creatures backed by server data take part in change and effect tracking.
        if (GameData?.ServerData != null)
        {
            GameData.ServerData.OnChange += OnCreatureChanged;
            GameData.ServerData.effects.OnAdd += OnEffectAdded;
            GameData.ServerData.effects.OnRemove += OnEffectRemoved;
        }
    }

    /// <summary>
    /// Reconciles local hitpoints with the server value. For example, local 50 and server 30 sets
    /// the bar to 30 and shows -20; a server value of zero or less then plays the death animation.
    /// Queued effect additions are flushed whether or not hitpoints differed.
    /// </summary>
    public void CheckState()
    {
        if (GameData.LocalHitpoints != GameData.ServerData.hp)
        {
            var value = GameData.ServerData.hp - GameData.LocalHitpoints;
            SetHitpoints((int)GameData.ServerData.hp);
            DisplayActionInfo(value.ToString());

            if (GameData.ServerData.hp <= 0)
            {
                RunDeathAnimation();
            }
        }

        ApplyPendingEffects();
    }

    private void OnCreatureChanged(List<Colyseus.Schema.DataChange> changes)
    {
    }

    private void OnEffectAdded(int key, Effect value)
    {
        // Queued rather than applied, so the icon and flags appear when the next action result or
        // state check is processed.
        _pendingEffectAdditions.Add(() =>
        {
            // An effect the server removed before this runs is not shown.
            if (!GameData.ServerData.effects.items.ContainsValue(value)) return;
            Statusbar.Effects.Add(value);

            // Turns and value changes refresh the effect's icon. Other fields are ignored.
            value.OnChange += (List<Colyseus.Schema.DataChange> changes) =>
            {
                foreach (var item in changes)
                {
                    switch (item.Field)
                    {
                        case "turns":
                            Statusbar.Effects.Change(value);
                            break;

                        case "value":
                            Statusbar.Effects.Change(value);
                            break;
                    }
                }
            };

            // Only taunt and stun set game-data flags. Other effects only get a status bar icon.
            switch (value.effectId)
            {
                case "taunt":
                    GameData.IsTaunted = true;
                    break;
                case "stun":
                    GameData.IsStunned = true;
                    break;
            }
        });
    }

    /// <summary>
    /// Removal runs at once, not queued. A queued addition for the same effect is then skipped by
    /// its ContainsValue check.
    /// </summary>
    private void OnEffectRemoved(int key, Effect value)
    {
        switch (value.effectId)
        {
            case "taunt":
                GameData.IsTaunted = false;
                break;
            case "stun":
                GameData.IsStunned = false;
                break;
        }

        Statusbar.Effects.Remove(value.uniqueId);
        ActiveEffects.Remove(value.effectId);
    }

    private void DisplayActionInfo(string text)
    {
        // A text-only message, for example "-20" from CheckState.
        var messageData = new UICombatStatusBar.PendingMessage();
        messageData.message = text;
        Statusbar.InstantiateNewMessage(messageData);
    }

    /// <summary>
    /// Preloads the hit, death, run and select sounds and every effect and on-hit sound of the
    /// ability for the creature's current evolution. Null sound sets are skipped.
    /// </summary>
    private void PreloadAudio()
    {
        var body = MetaData.Body;
        
        if (body.OnHit != null)
            body.OnHit.PreloadAll();

        if (body.OnDeath != null)
            body.OnDeath.PreloadAll();

        if (body.OnRun != null)
            body.OnRun.PreloadAll();

        if (body.OnSelect != null)
            body.OnSelect.PreloadAll();

        CombatAction action = body.GetAbility(MetaData.evolution);
    
        // Without an ability for this evolution only the body sounds are preloaded.
        if (action == null)
            return;
        
        if(action.abilityEffects != null)
            foreach (var abilityEffect in action.abilityEffects.Values)
            foreach (var fxItem in abilityEffect.FxList)
            {
                fxItem.EffectSound?.PreloadAll();
                fxItem.OnHitSound?.PreloadAll();
            }
    }

    private void Update()
    {
        // Runs every frame, but SetSize only touches the transform when the scale moves by more
        // than 0.01.
        SetSize();
    }

    private float lastSize = -1;
    /// <summary>
    /// Scale grows with camera distance: 12 or closer gives 1, 28 or farther gives 1.5, linear
    /// between. For example, distance 20 gives t 0.5 and scale 1.25. lastSize starts at -1, so the
    /// first valid call always applies.
    /// </summary>
    public void SetSize()
    {
        if(Body == null || lastCamera == null)
            return;

        var distance = Vector3.Distance(Body.transform.position, lastCamera.transform.position);
        var t = Mathf.InverseLerp(12f, 28f, distance);

        var result = Mathf.Lerp(1f, 1.5f, t);
        if (Math.Abs(lastSize - result) > 0.01f)
        {
            transform.localScale = new Vector3(result, result, result);
            lastSize = result;
        }
    }

    private IEnumerator CreateHitpointBar(CreatureMetadata data)
    {
        // Waits until the body has been instantiated before registering with UICombat.
        yield return new WaitUntil(() => Body != null);

        _statusBar = UICombat.Instance.RegisterHitpointSilder(data, this);
    }

    private void OnRoundStarted()
    {
        // Only re-shows a hidden bar, visible only while the creature has hitpoints left.
        if (!_statusBar.gameObject.activeSelf)
        {
            _statusBar.ToggleVisibility(GameData.LocalHitpoints > 0, true);
        }
    }

    private void OnTurnStarted(AttackDataLogsWrapper roundData)
    {
        ResetForTurn();
    }

    /// <summary>
    /// Groups results by effect id. For example, damage on A, damage on B and stun on A give two
    /// groups: damage with targets A and B, and stun with target A. Each group gets one VFX launch
    /// or direct processing.
    /// </summary>
    public void InvokeAction(ActionPassData actionPassData)
    {
        Dictionary<string, List<TurnData>> actionsGrouped = new Dictionary<string, List<TurnData>>();

        foreach (var item in actionPassData.data.items)
        {
            if (actionsGrouped.ContainsKey(item.effectId))
            {
                actionsGrouped[item.effectId].Add(item);
            }
            else
            {
                actionsGrouped.Add(item.effectId, new List<TurnData>() { item });
            }
        }


        foreach (var actionList in actionsGrouped)
        {
            // Targets follow the item order, and a target that appears twice in a group is listed
            // twice.
            List<CombatCreatureController> controllers = new List<CombatCreatureController>();
            
            foreach (var item in actionList.Value)
            {
                controllers.Add(CombatManager.GetCharacterControllerById(item.target));
            }
            
            var @params = new ZeeVfxSystem.ZeeVfxParams
            {
                effectId = actionList.Key,
                invoker = this,
                targets = controllers,
                actionPassData = actionPassData
            };
            
            // With a VFX the results are not applied here. Without one, each target processes its
            // result at once, with no visuals.
            var vfxPrefab = actionPassData.action.GetEffect(actionList.Key);
            
            if (vfxPrefab != null)
            {
                var vfx = UnityEngine.Object.Instantiate(vfxPrefab);
                // The effect is launched at the tile given by CombatManager.LastTile.
                vfx.LaunchFx(@params, CombatManager.Instance.tileManager.GetTile(CombatManager.Instance.LastTile));
            }
            else
            {
                foreach (var item in actionList.Value)
                {
                    var target = CombatManager.GetCharacterControllerById(item.target);
                    target.ProcessActionResult(item, actionPassData.data.invoker);
                }
            }
        }
    }
    /// <summary>
    /// Only damage, heal and reflect change hitpoints and show numbers. Other effect ids still go
    /// through the kill check, the boss hide, the light haptic impact and the effect flush.
    /// </summary>
    public void ProcessActionResult(TurnData data, string invoker)
    {
        if (data != null)
        {
            switch (data.effectId)
            {
                case "damage":
                case "heal":
                case "reflect":
                    SetHitpoints(data.hpLeft);
                    DisplayActionInfo(data, invoker);
                    break;
            }
        }

        if (data.kill)
        {
            RunDeathAnimation();
        }

        // Any boss among the combatants counts.
        bool bossInFight = CombatManager.Creatures.Find(i => i.IsBoss) != null;
        if (GameData.LocalHitpoints <= 0 && bossInFight)
        {
            // Waits 3 seconds, then slides the body down to local y -10 over 2 seconds.
            Hide(2f, 3f);
        }

        TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
        // Flushing here makes queued effect icons appear together with the hit that caused them.
        ApplyPendingEffects();
    }

    private void ApplyPendingEffects()
    {
        // Runs in queue order and clears afterwards. A closure that queued another addition would
        // modify the list during enumeration and throw.
        foreach (var act in _pendingEffectAdditions) act.Invoke();

        _pendingEffectAdditions.Clear();
    }

    private void RunDeathAnimation()
    {
        // Turns off the alive state and triggers the hurt animation. Active effects are cleared
        // because a dead creature shows none.
        Body.SetAnimationState("IsAlive", false);
        Body.TriggerAnimation(BodyBehaviour.AnimationType.Hurt);
        ActiveEffects.RemoveAll();
    }

    public void Hide(float time, float delay)
    {
        // Hide may be called after the creature or its body was destroyed. Unity's null checks
        // then stop the tween from starting.
        if (this == null || gameObject == null || Body == null || Body.gameObject == null) return;
        LeanTween.moveLocalY(Body.gameObject, -10, time).setDelay(delay);
    }

    /// <summary>
    /// Non-positive amounts show nothing. The animation flies from this creature in the gameplay
    /// camera to the UI. On finish it announces CombatManager.coinsEarned, the running total rather
    /// than this amount.
    /// </summary>
    public void ShowFloatingSecodaryCurrency(int targetCoins, ItemType type)
    {
        if (targetCoins <= 0) return;

        var animation = new UIFloatingResources.FloatingAnimationConstructor();
        animation._amount = targetCoins;
        animation._type = type;
        animation._startPoint = transform;
        animation._startCamera = JobTargetCamera.Gameplay;
        animation._endCamera = JobTargetCamera.UI;
        animation._isSpread = false;
        animation._startSound = false;
        animation._customEndPoint = false;
        animation._customSize = true;
        animation.customItemSize = 100f;
        animation.offset = new Vector3(0, 150, 0);
        animation.finishCallback = () =>
        {
            CombatManager.OnCoinsChanged?.Invoke(CombatManager.Instance.coinsEarned);
        };
        
        GameManager.CommonUI.FloatingResources.RunFloatingResourceBunch(animation);
    }

    /// <summary>
    /// Experience flies to the target's status bar expFlyTarget. On arrival the target shows, for
    /// example, "+25 EXP" at size 40 with colour "exp" and refreshes its bar. The target's status
    /// bar must exist.
    /// </summary>
    public void ShowFloatingExp(int exp, CombatCreatureController target)
    {
        if (exp <= 0) return;

        var animation = new UIFloatingResources.FloatingAnimationConstructor();
        animation._amount = exp;
        animation._type = ItemType.Experience;
        animation._startPoint = transform;
        animation._startCamera = JobTargetCamera.Gameplay;
        animation._endPoint = target._statusBar.expFlyTarget;
        animation._endCamera = JobTargetCamera.UI;
        animation._isSpread = false;
        animation._startSound = false;
        animation._customSize = true;
        animation._customEndPoint = true;
        animation.customItemSize = 35f;
        animation.offset = new Vector3(0, 100, 0);
        animation.finishCallback = () =>
        {
            target.DisplayMessage(target.GameData.Id, "+" + exp + " EXP", 40f, "exp");
            target._statusBar.RefreshExp(true);
        };
        
        GameManager.CommonUI.FloatingResources.RunFloatingResourceBunch(animation);
    }

    /// <summary>
    /// Every skinned mesh under the body gets a one-slot shared material array, so a multi-material
    /// mesh ends up with a single material. Assigning sharedMaterials avoids per-renderer material
    /// copies.
    /// </summary>
    public void ChangeMaterial(string id)
    {
        var mat = Database.Materials.CharacterMaterials.GetMaterial(id);

        var renderers = Body.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach (var render in renderers)
        {
            render.sharedMaterials = new Material[]{mat};
        }
    }

    /// <summary>
    /// Spawns a floating text under the status bar's pivot. Nothing is shown when there is no
    /// status bar.
    /// </summary>
    private void DisplayMessage(string invokerId, string message, float size, string colorId = "kill")
    {
        var invokerType = CombatManager.GetCharacterControllerById(invokerId).MetaData.CharacterTypeData.id;
        var targetType = CombatManager.GetCharacterControllerById(invokerId);
        if (_statusBar != null) 
        {
            var instance = Instantiate(_statusBar.DamageTextPrefab, _statusBar.DamageTextPivot.transform);
            instance.GetComponent<DamageText>().ShowText(message, colorId, size);
        }
    }

    /// <summary>
    /// Queues label messages in a fixed order: kill, stunned, reflected, blocked, then dodged or
    /// critical, with dodged winning. The number message comes last. Effect ids are matched against
    /// lower-cased enum names, for example EffectType.Damage gives "damage".
    /// </summary>
    private void DisplayActionInfo(TurnData turnData, string attacker)
    {
        if (turnData.kill)
        {
            var messageData = new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_kill") , 
                colorId = "kill"
            };

            _statusBar.InstantiateNewMessage(messageData);
        }

        if (turnData.effectId == EffectType.Stun.ToString().ToLower())
        {
            var stunnedMessage = new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_stunned"),
                colorId = "kill"
            };

            _statusBar.InstantiateNewMessage(stunnedMessage);
        }

        if (turnData.effectId == EffectType.Reflect.ToString().ToLower())
        {
            var reflectedMessage = new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_reflected"),
                colorId = "kill"
            };

            Statusbar.InstantiateNewMessage(reflectedMessage);
        }

        if (turnData.blocked)
        {
            _statusBar.InstantiateNewMessage(new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_blocked"), 
                colorId = "kill"
            });
        }

        if (turnData.dodge)
        {
            var messageData = new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_dodged"), 
                colorId = "kill"
            };
            
            _statusBar.InstantiateNewMessage(messageData);
        }
        else if (turnData.critical)
        {
            var messageData = new UICombatStatusBar.PendingMessage
            {
                message = GameManager.Localization.GetLocalizedValue("ingame_critical"),
                colorId = "kill"
            };
 
            _statusBar.InstantiateNewMessage(messageData);
        }

        var invokerType = CombatManager.GetCharacterControllerById(attacker).MetaData.CharacterTypeData.id;
        var targetType = CombatManager.GetCharacterControllerById(turnData.target);

        string colorId = "defaultDamage";
        string colorGroup = "";
        int value = turnData.value;

        // Damage is shown negative, so 30 becomes -30. A strong hit takes the attacker's type
        // colour and a weak hit the target's type colour; otherwise the default damage colour is
        // used.
        if (turnData.effectId == EffectType.Damage.ToString().ToLower())
        {
            if (turnData.strong)
            {
                colorId = invokerType;
                colorGroup = "type";
            }
            else if (turnData.weak)
            {
                colorId = targetType.MetaData.CharacterTypeData.id;
                colorGroup = "type";
            }
            value = -value;
        }
        else if (turnData.effectId == EffectType.Heal.ToString().ToLower())
        {
            // A heal is always shown positive in the default heal colour.
            colorId = "defaultHeal";
            colorGroup = "";
            value = Mathf.Abs(value);
        }

        if (turnData.effectId == "reflect")
        {
            // Reflect keeps the default colour and is shown negated, so 30 becomes -30.
            value = value * -1;
        }

        // The number is shown only when the raw value is positive and the hit was neither blocked
        // nor dodged. A zero heal shows nothing.
        if (turnData != null && turnData.value > 0 && !turnData.blocked && !turnData.dodge)
        {
            var messageData = new UICombatStatusBar.PendingMessage();
            messageData.colorId = colorId;
            messageData.colorGroup = colorGroup;
            messageData.isDamage = true;
            messageData.damage = value;
            
            _statusBar.InstantiateNewMessage(messageData);
        }
    }

    /// <summary>
    /// The status bar is shown only for a living creature. A living body is snapped back to the
    /// local origin with no rotation, undoing any offset or turn left on it.
    /// </summary>
    public void ResetForTurn()
    {
        Statusbar?.ToggleVisibility(GameData.LocalHitpoints > 0, false);
        targetIndicator.SetActive(false);

        if (GameData.LocalHitpoints > 0 && Body != null)
        {
            Body.transform.localPosition = Vector3.zero;
            Body.transform.localEulerAngles = Vector3.zero;
        }
    }

    public void ToggleExecutorSelection(string id)
    {
        // Shown only on the creature whose id matches, and never on a boss.
        executorIndicator.SetActive(id == MetaData.id && !GameData.IsBoss);
    }

    public void ToggleTargetSelection(string id)
    {
        targetIndicator.SetActive(id == MetaData.id);
    }

    public void SetHitpoints(int hitpoints)
    {
        // Requires the status bar to exist.
        _statusBar.SetHitpoints(hitpoints, false);
    }

    private void OnTargetAssigned(ContractUserActionInput roundInputData)
    {
        if (MetaData.id == roundInputData.invokerId) return;
    }

    private void AnimationPhaseStarted()
    {
        // Hides the executor marker as soon as actions start animating.
        executorIndicator.SetActive(false);
    }
}
