/*
 * Plays a configured list of visual-effect steps for one combat action, then applies the action's
 * logged results and removes itself. LaunchFx starts a coroutine that walks FxList in order. Each
 * step may trigger animations, spawn pending creatures or schedule a camera shake, and then does
 * one of four things: moves the invoker to its first target, simply waits, fires projectiles at
 * each target, or places an effect at each target. Spawned objects are collected in _effects so
 * KillFx can cancel their tweens and destroy them along with this GameObject. The move step hands
 * obj, from and to to OnValueUpdate, and DoSurface throttles footstep effects through
 * surfaceCooldown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class ZeeVfxSystem : MonoBehaviour
{
    #region Enums

    /// <summary>
    /// Each member name is turned into a string with ToString and passed to ShakeManager.AddShake,
    /// so renaming a member changes the key the shake manager receives.
    /// </summary>
    public enum ShakeEffectType
    {
        MiniExplosion = 0,
        Hit = 1,
        VerticalExplosion = 2,
        LongExplosion = 3,
    }
    
    /// <summary>
    /// Read only in the effect branch, where it sets how long the sequence waits after that step.
    /// instant waits zero. useParticleTimeAndOffset waits the particle system's main duration plus
    /// timeOffset, floored at zero. staticTime waits timeOffset exactly as set.
    /// </summary>
    public enum ZeeVfxContinuationType
    {
        instant,
        useParticleTimeAndOffset,
        staticTime
    }
    
    /// <summary>
    /// Picks the anchor GetTargetPosition starts from. invoker also makes the effect branch run
    /// once instead of once per target, and makes TriggerAnimations animate only the invoker. Only
    /// target enables the hurt and death handling after an effect or projectile lands.
    /// </summary>
    public enum ZeeVfxTargetType
    {
        target,
        invoker,
        custom,
        targetTeam,
        friendlyTeam
    }

    /// <summary>
    /// Used under the target, custom and invoker anchors to choose the point on the creature: its
    /// root transform, its Ability1Spawn point, or its OnHitPoint.
    /// </summary>
    public enum ZeeVfxTargetTypeSpecial
    {
        direct,
        projectileSpawn,
        hitPoint
    }

    /// <summary>
    /// Selects which of the four branches SequencedLaunch runs for a step.
    /// </summary>
    public enum ZeeVfxType
    {
        Custom,
        Projectile,
        Effect,
        Move
    }

    #endregion

    #region ClassesAndStructs

    /// <summary>
    /// Shared by every step of one launch. The invoker field can be reassigned during a chained
    /// projectile volley and is put back once that volley ends.
    /// </summary>
    public class ZeeVfxParams
    {
        public String effectId;
        public CombatCreatureController invoker;
        public List<CombatCreatureController> targets;
        public ActionPassData actionPassData;
    }
    
    [System.Serializable]
    public class ZeeVfxSequenceItem
    {
        #region Variables

        // Vfx System
        public ZeeVfxType vfxType;
        public ZeeVfxTargetType targetType;
        public ZeeVfxTargetTypeSpecial targetTypeSpecial;
        public bool ignoreVerticalPosition;
        public float endDelay;
        
        // Sounds
        public AudioData EffectSound;

        // VFX
        public bool ShakeEffect;
        public ShakeEffectType ShakeEffectType;
        public float shakeEffectDelay;
        public GameObject effectPrefab;

        // Direction
        public bool ControlDirection;
        public bool ControlParticleDirection;
            
        // Continuous affect(heal, debuff, buff, etc.)
        public bool isPersistantAura;

        // Projectile
        public GameObject projectilePrefab;
        /// <summary>
        /// Despite the name, this is the spline travel time in seconds, so a larger value makes the
        /// projectile slower. Unless ignoreProjectileSpeedDelay is set, it is also added to the
        /// wait LaunchProjectile returns.
        /// </summary>
        public float projectileSpeed = .75F;
        public ZeeVfxContinuationType continuationType;
        /// <summary>
        /// Used three ways: added to the wait after each projectile, added to the particle duration
        /// for useParticleTimeAndOffset, and used alone as the wait for staticTime.
        /// </summary>
        public float timeOffset;
        /// <summary>
        /// Zero or negative counts are treated as one volley.
        /// </summary>
        public int projectileCount;
        public float projectileDelay;
        /// <summary>
        /// When this is null the projectile still flies, but no hit effect, shake, animation,
        /// sound, punch or alive-state update happens on arrival.
        /// </summary>
        public GameObject OnHitEffect;
        public AudioData OnHitSound;
        public bool OnHitShakeEffect;
        public bool hasOnHitAnimation;
        public bool onHitPunchEffect;
        public Vector3 projectileHitOffset;
        public BodyBehaviour.AnimationType onHitAnimation;
        public ShakeEffectType OnHitShakeEffectType;
        /// <summary>
        /// Hides the projectile on arrival instead of leaving it at the end point until KillFx
        /// destroys it.
        /// </summary>
        public bool disableProjectileOnFinish;
        public bool ignoreProjectileSpeedDelay;
        /// <summary>
        /// Added to the height of the midpoint between spawn and target, which forms the middle
        /// control point of the spline; zero gives a nearly straight path.
        /// </summary>
        public float projectileArchAltitude;

        // Position offsets
        public Vector3 positionOffset;
        public bool randomizeStartPosition;
        /// <summary>
        /// Scales a random point inside the unit sphere that is added to the projectile spawn
        /// point. For example, 0.5 scatters the spawn by up to half a unit.
        /// </summary>
        public float randomizeStartPositionMultiplier;
        public Vector3 endPositionOffset;
        /// <summary>
        /// GetTargetPosition adds an unscaled unit-sphere offset when this is set. The multiplier
        /// below only scales where the extra critical-hit copy is placed.
        /// </summary>
        public bool randomizeEndPosition;
        public float randomizeEndPositionMultiplier;

        // Custom
        public bool criticalFx;
        /// <summary>
        /// Plays a random side-step on the target when the log marks a dodge. The Hurt animation is
        /// skipped on a dodge even when this is off.
        /// </summary>
        public bool dodgeFx;

        public bool hasAnimation;
        /// <summary>
        /// Besides adding the logged spawned creatures, this also turns off the hurt and
        /// alive-state handling for the effect step.
        /// </summary>
        public bool spawnPendingZees;
        public BodyBehaviour.AnimationType animationType;
        
        #endregion

        #region Methods
        public void Migrate()
        {
        }

        #endregion

        #region Properties

        public bool IsMove => vfxType == ZeeVfxType.Move;
        public bool IsCustom => vfxType == ZeeVfxType.Custom;
        public bool IsProjectile => vfxType == ZeeVfxType.Projectile;
        public bool IsEffect => vfxType == ZeeVfxType.Effect;
        public bool IsProjectileOrEffect => vfxType == ZeeVfxType.Effect || vfxType == ZeeVfxType.Projectile;

        private string GetFxName
        {
            get
            {
                switch (vfxType)
                {
                    case ZeeVfxType.Custom:
                        return "Custom";
                    case ZeeVfxType.Projectile:
                        return "Projectile";
                    case ZeeVfxType.Effect:
                        return "Effect";
                    case ZeeVfxType.Move:
                        return "Move";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Suppresses the delayed OnDeath sound in both the effect branch and the projectile hit
        /// path.
        /// </summary>
        public bool forceDisableAnyDeathSound;

        #endregion
    }

    #endregion

    #region Variables

    /// <summary>
    /// Holds every instantiated effect, projectile, hit effect and critical copy so KillFx can
    /// destroy them. Persistent auras are kept out of this list and handed to ZeeVfxLauncher
    /// instead, so they outlive this component.
    /// </summary>
    private List<GameObject> _effects = new List<GameObject>();
    
    /// <summary>
    /// Wait after a Move step before the next step starts. MoveEnumerator keeps running for about
    /// 1.95 s (0.5 + 0.5 + 0.5 + 0.45), so later steps overlap the tail of the move.
    /// </summary>
    const float moveTime = 0.5f;                                         
    /// <summary>
    /// Duration of the run towards the target's attack point.
    /// </summary>
    const float attackTimeFirstPart = 0.5f;                             
    /// <summary>
    /// Pause after the Attack animation is triggered, before the OnHit sound plays.
    /// </summary>
    const float attackTimeSecondtPart = 0.5f;                               
    /// <summary>
    /// Duration of the hop back to the body's resting local position.
    /// </summary>
    const float resetTime = 0.45f;                                           
                                                                                    // Element lerp/move positioner; 
    public List<ZeeVfxSequenceItem> FxList;
    /// <summary>
    /// Set by MoveEnumerator just before the return hop and read each frame by OnValueUpdate. There
    /// is one set of these fields, so a later move overwrites the values of any hop still running.
    /// </summary>
    private GameObject obj;
    private Vector3 from;
    private Vector3 to;

    private Coroutine _current;

    #endregion
    
    private Coroutine _onHit;
    /// <summary>
    /// Starts below zero so the first DoSurface call spawns a footstep at once.
    /// </summary>
    private float surfaceCooldown = -1;

    #region Methods
    /// <summary>
    /// Each component serves a single launch, because the coroutine ends by destroying this
    /// GameObject.
    /// </summary>
    public void LaunchFx(ZeeVfxParams parameters, WorldTile worldTile)
    {
        StartCoroutine(SequencedLaunch(FxList, parameters, worldTile));
    }

    private IEnumerator<WaitForSeconds> SequencedLaunch(List<ZeeVfxSequenceItem> sequence, ZeeVfxParams parameters, WorldTile worldTile)
    {
        if (sequence.Count < 0)
        {
            Debug.LogError($"Trying to run empty vfx sequence!");
            yield break;
        }

        for (int i = 0; i < sequence.Count; i++)
        {
            ZeeVfxSequenceItem fxSettings = sequence[i];

            float waitTime = 0;

            if (fxSettings.hasAnimation)
            {
                TriggerAnimations(fxSettings.targetType, fxSettings.animationType, parameters);
            }

            // Skipped when CombatManager.Instance is null.
            if (fxSettings.spawnPendingZees)
            {
                if (CombatManager.Instance != null)
                {
                    // The spawned creatures are read from the log entry whose target id equals the
                    // invoker id.
                    TurnData spawnedCreatures = parameters.actionPassData.data.GetLogDataItemByTargetId(parameters.actionPassData.data.invoker);
                    CombatManager.Instance.AddNewControllers(spawnedCreatures.spawnedCreatures);
                }
            }

            if (fxSettings.ShakeEffect)
            {
                // Scheduled through LeanTween so the shake never holds up the sequence.
                LeanTween.delayedCall(fxSettings.shakeEffectDelay, (o) =>
                {
                    Welsatia.CameraShake.ShakeManager.I.AddShake(fxSettings.ShakeEffectType.ToString());
                    
                });
            }

            if (fxSettings.IsMove)
            {
                // MoveToTarget starts its own coroutine and returns at once. The sequence then
                // waits only moveTime plus endDelay.
                MoveToTarget(fxSettings, parameters);
                fxSettings.EffectSound?.Play(parameters.invoker.Body.transform);
                yield return new WaitForSeconds(moveTime + fxSettings.endDelay);
            }
            else if (fxSettings.IsCustom)
            {
                fxSettings.EffectSound?.Play(parameters.invoker.Body.transform);
                yield return new WaitForSeconds(fxSettings.endDelay);
            }
            else if (fxSettings.IsProjectile)
            {
                // Example: projectileCount 2 with 3 targets fires 6 projectiles, grouped as two
                // passes over the target list.
                int repeatAmount = fxSettings.projectileCount > 0 ? fxSettings.projectileCount : 1;
                // Kept so the invoker can be put back after the chained case reassigns it.
                CombatCreatureController caster = parameters.invoker;
                for (int repetition = 0; repetition < repeatAmount; repetition++)
                {
                    for (int targetIndex = 0; targetIndex < parameters.targets.Count; targetIndex++)
                    {
                        fxSettings.EffectSound?.Play(parameters.invoker.Body.transform);

                        // A few action ids get special pacing. Every other id falls through to the
                        // default, which fires without waiting for travel.
                        switch (parameters.actionPassData.action.serverData.id)
                        {
                            case "chomp_evo_1":
                                if (targetIndex > 0)
                                {
                                    // For this ability each projectile after the first starts from
                                    // the previous target, chaining the hits; the caster is put
                                    // back after each volley.
                                    parameters.invoker = parameters.targets[targetIndex - 1];
                                }
                                waitTime = LaunchProjectile(parameters, worldTile, fxSettings, targetIndex);
                                yield return new WaitForSeconds(waitTime);
                                break;
                            // Only the first target gets a projectile, and the sequence waits for
                            // it. Each target then gets onHitAnimation straight away, spaced by
                            // projectileDelay.
                            case "taka_evo_1":
                                if (targetIndex == 0)
                                {//spins over them
                                    waitTime = LaunchProjectile(parameters, worldTile, fxSettings, targetIndex);
                                    yield return new WaitForSeconds(waitTime);
                                }
                                
                                parameters.targets[targetIndex].Body.TriggerAnimation(fxSettings.onHitAnimation); // Play the animation at the end
                                break;
                            default:
                                // No travel wait here, so projectiles overlap and are spaced only
                                // by projectileDelay.
                                waitTime = LaunchProjectile(parameters, worldTile, fxSettings, targetIndex);
                                break;
                        }
                        
                        // Applied after every target, including the last one.
                        yield return new WaitForSeconds(fxSettings.projectileDelay);
                    }
                    parameters.invoker = caster;
                }
            }
            else
            {
                fxSettings.EffectSound?.Play(parameters.invoker.Body.transform);

                // Even with one repetition for invoker, targets[0] is still read as currentTarget,
                // so parameters.targets needs at least one entry in every case.
                int repeatAmount = fxSettings.targetType == ZeeVfxTargetType.invoker ? 1 : parameters.targets.Count;
                for (int repetition = 0; repetition < repeatAmount; repetition++)
                {
                    // The current target that will get vfx to their position
                    CombatCreatureController currentTarget = parameters.targets[repetition];

                    // Who is the caster for finding the enemy position.
                    TeamType teamType = parameters.invoker.GameData?.Team ?? TeamType.TeamA;

                    Vector3 targetPosition = GetTargetPosition(fxSettings, parameters, currentTarget, worldTile, teamType);

                    // Instantiate effect at given battle field position.
                    GameObject vfx = Instantiate(fxSettings.effectPrefab, targetPosition,
                        Unity.Mathematics.quaternion.identity);
                    ParticleSystem particleSystemComponent = vfx.GetComponent<ParticleSystem>();

                    
                    if (fxSettings.ControlParticleDirection)
                    {
                        // Looks at the target position reflected away from the invoker, which
                        // points the effect's forward axis along the invoker-to-target direction.
                        // Example: invoker at (0,0,0) and target at (4,0,0) give a look point of
                        // (8,0,0), so forward is +x.
                        vfx.gameObject.transform.LookAt(targetPosition + (targetPosition - parameters.invoker.Body.transform.position));
                    }
                    
                    if (fxSettings.ControlDirection)
                    {
                        // Faces the invoker towards this target, then keeps only the yaw so the
                        // body stays upright.
                        parameters.invoker.Body.transform.LookAt(parameters.targets[repetition].transform.position);
                        parameters.invoker.Body.transform.localEulerAngles = new Vector3(0f, parameters.invoker.Body.transform.localEulerAngles.y, 0f);

                        Transform dirTarget = parameters.invoker.Body.transform;
                        if (fxSettings.ControlDirection)
                        {
                            // After 1.5 s the local rotation goes back to zero. The null check
                            // covers a body destroyed before the call runs.
                            LeanTween.delayedCall(gameObject, 1.5f, () =>
                            {
                                if (dirTarget != null && dirTarget.transform != null)
                                {
                                    dirTarget.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                                }
                            });
                        }
                    }

                    // Make sure if we can charge the fx with vfxitem
                    TurnData logItem = parameters.actionPassData?.data?.items.Find(r => r.target == currentTarget.GameData.Id && r.effectId == parameters.effectId);
                    bool bypassOnHit = false;

                    #region Tracker Logging

                    // When logItem is null (no action data, or no entry for this target and
                    // effectId), crit and dodge visuals are skipped, and the alive state comes
                    // from GameData.
                    if (logItem != null)
                    {
                        if (logItem.critical && fxSettings.criticalFx)
                        {
                            vfx.transform.localScale *= 1.5f;
                            LeanTween.delayedCall(0.2f, () =>
                            {
                                // This second copy goes into _effects so KillFx destroys it. The
                                // enlarged original keeps its 1.5 scale unless the aura boss
                                // scaling below overwrites it.
                                GameObject effect = Instantiate(fxSettings.effectPrefab,
                                    targetPosition + Random.insideUnitSphere * fxSettings.randomizeEndPositionMultiplier,
                                    Unity.Mathematics.quaternion.identity);
                                _effects.Add(effect);
                            });
                        }

                        if (logItem.dodge)
                        {
                            bypassOnHit = true;

                            if (fxSettings.dodgeFx)
                            {
                                // Random.Range on ints excludes the upper bound, so side is 0 or
                                // 1. Side 1 steps left with positive tilts; side 0 steps right
                                // with negative tilts.
                                int side = Random.Range(0, 2);

                                Vector3 targetLocalPos = side == 1
                                    ? Vector3.left * Random.Range(1.3f, 1.5f)
                                    : Vector3.right * Random.Range(1.3f, 1.5f);
                                float dodgeZRot = side == 1 ? Random.Range(5f, 10f) : Random.Range(-5f, -10f);
                                float dodgeYRot = side == 1 ? Random.Range(15f, 20f) : Random.Range(-15f, -20f);

                                // Running tweens are cancelled and the local position reset first,
                                // so an earlier tween cannot leave the body offset. Ping-pong with
                                // one loop moves out and back over 0.5 s in total.
                                LeanTween.cancel(currentTarget.Body.gameObject);
                                currentTarget.Body.transform.localPosition = Vector3.zero;
                                LeanTween.moveLocal(currentTarget.Body.gameObject, targetLocalPos, 0.25f)
                                    .setLoopPingPong(1).setEaseOutExpo();
                                LeanTween.rotateLocal(currentTarget.Body.gameObject, new Vector3(0, dodgeYRot, dodgeZRot),
                                    0.25f).setLoopPingPong(1).setEaseOutExpo();
                            }
                        }
                    }
                    #endregion


                    if (fxSettings.isPersistantAura)
                    {
                        // Reparented while keeping its world position, so the aura follows the
                        // target from now on.
                        vfx.transform.SetParent(currentTarget.Body.transform, true);
                        vfx.GetComponent<ZeeVfxReferenceSystem>()?.Setup(currentTarget);
                        currentTarget.ActiveEffects.Add(parameters.effectId, vfx);

                        if (currentTarget.GameData.IsBoss)
                        {
                            // Sets an absolute scale, which replaces the 1.5 critical enlargement
                            // if both apply.
                            vfx.transform.localScale = Vector3.one * 5;
                        }
                    }

                    // Hit reactions run only for the target anchor, and not on steps that spawn
                    // pending creatures.
                    if (currentTarget != null && !fxSettings.spawnPendingZees && fxSettings.targetType == ZeeVfxTargetType.target)
                    {
                        if (fxSettings.hasOnHitAnimation && !bypassOnHit)
                        {
                            currentTarget.Body.TriggerAnimation(BodyBehaviour.AnimationType
                                .Hurt); // Play the animation at the end
                        }

                        if (currentTarget.GameData != null)
                        {
                            bool alive = currentTarget.GameData.IsAlive;

                            if (logItem != null)
                            {
                                // A logged kill takes priority over GameData.IsAlive.
                                // ProcessActionResult only applies the results after the whole
                                // sequence, so the visuals have to follow the log.
                                alive = !logItem.kill;
                            }

                            currentTarget.Body.SetAnimationState("IsAlive", alive);

                            if (!alive && !fxSettings.forceDisableAnyDeathSound)
                            {
                                // Delayed 0.35 s so the death sound comes after the hurt animation
                                // starts.
                                LeanTween.delayedCall(0.35f,
                                    () => currentTarget.MetaData.Body.OnDeath?.Play(currentTarget.transform));
                            }
                        }
                    }

                    if (!fxSettings.isPersistantAura)
                    {
                        _effects.Add(vfx);
                    }
                    else
                    {
                        if (ZeeVfxLauncher.Instance != null)
                        {
                            ZeeVfxLauncher.Instance.AddAura(vfx);
                        }
                    }

                    // The value is overwritten on each repetition, so the last target decides the
                    // wait. Example for useParticleTimeAndOffset: duration 2 with timeOffset -0.5
                    // waits 1.5 s; timeOffset -3 is clamped to 0.
                    switch (fxSettings.continuationType)
                    {
                        // Move on to next fx without any other wait.
                        case ZeeVfxContinuationType.instant:
                            waitTime = 0;
                            break;
                        // This applies to both projectile and effect. Effect in this sence is basically any particle occouring where the character is.
                        case ZeeVfxContinuationType.useParticleTimeAndOffset:
                            // Get the time of the particle effect. This is not accurate with particles using infinity, or layered effects on a single particle gameobject.
                            // However this is designed to never use that as all particles are meant to be prefabs.
                            float duration = particleSystemComponent != null ? particleSystemComponent.main.duration : 0f;
                            // wait the duration before launching the next effect, additionally use an offset to subtract or add more time.
                            waitTime = Mathf.Max(duration + fxSettings.timeOffset, 0);
                            break;
                        // Use the inputted time in the Time Offset to wait.
                        case ZeeVfxContinuationType.staticTime:
                            waitTime = fxSettings.timeOffset;
                            break;
                    }
                }
            }

            yield return new WaitForSeconds(waitTime);
        }

        if(CombatManager.Instance != null)
        {
            // Once every visual step has been started, each logged item for this effectId is
            // applied to its target's controller along with the invoker id. This is where the
            // action's game results take effect.
            foreach (TurnData p in parameters.actionPassData.data.items)
            {
                if (p.effectId == parameters.effectId)
                {
                    CombatManager.GetCharacterControllerById(p.target).ProcessActionResult(p, parameters.actionPassData.data.invoker);
                }
            }
        }

        // The 10 s pause lets tweens, particles and delayed calls that are still running finish
        // before KillFx destroys everything.
        yield return new WaitForSeconds(10);

        KillFx();
    }

    /// <summary>
    /// Returns how long the caller should wait: timeOffset plus the travel time, or timeOffset
    /// alone when ignoreProjectileSpeedDelay is set, floored at zero. Example: projectileSpeed 0.75
    /// with timeOffset -0.25 returns 0.5.
    /// </summary>
    private float LaunchProjectile(ZeeVfxParams parameters, WorldTile worldTile, ZeeVfxSequenceItem fxSettings, int targetIndex)
    {
        // Who is the caster for finding the enemy position.
        TeamType teamType = parameters.invoker.GameData?.Team ?? TeamType.TeamA;

        CombatCreatureController currentTarget = parameters.targets[targetIndex];
        Vector3 targetPosition = GetTargetPosition(fxSettings, parameters, currentTarget, worldTile, teamType);

        // Add the particlegameobject to the scene, however give it no final position yet.
        GameObject vfx = Instantiate(fxSettings.projectilePrefab, targetPosition,
            Unity.Mathematics.quaternion.identity);
        ParticleSystem particleSystemComponent = vfx.GetComponent<ParticleSystem>();
        _effects.Add(vfx);
        
        float endTime = fxSettings.projectileSpeed;

        // Since the position of the gameobject has changed we need to update the particles reference to not create a world space offset.
        vfx.transform.position = parameters.invoker.Body.bodyReferences.Ability1Spawn.transform.position + fxSettings.positionOffset + (fxSettings.randomizeStartPosition ? Random.insideUnitSphere * fxSettings.randomizeStartPositionMultiplier : Vector3.zero);
        // Only the projectile aimed at the first target can shake the camera, so a multi-target
        // volley shakes once per pass.
        bool addCameraShake = targetIndex == 0;
        bool playSingleSound = false;

        Vector3 spawnPoint = vfx.gameObject.transform.position;
        Vector3 arch = (targetPosition + vfx.gameObject.transform.position) / 2;
        arch.y += fxSettings.projectileArchAltitude;
        Vector3 end = targetPosition;
        // Creating a projectile within a time based on the fxSettings.
        Vector3[] path = new Vector3[] { spawnPoint, spawnPoint, arch, end, end };
        LeanTween.moveSpline(vfx.gameObject, path, endTime).setOnComplete(() =>
        {           
            if (fxSettings.disableProjectileOnFinish)
            {
                vfx.gameObject.SetActive(false);
            }

            if (fxSettings.OnHitEffect != null)
            {
                GameObject onHitEffect = Instantiate(fxSettings.OnHitEffect, targetPosition + fxSettings.projectileHitOffset, Quaternion.identity);
                _effects.Add(onHitEffect);

                if (fxSettings.OnHitShakeEffect && addCameraShake == true)
                {
                    Welsatia.CameraShake.ShakeManager.I.AddShake(fxSettings.OnHitShakeEffectType.ToString());
                }

                if (fxSettings.hasOnHitAnimation)
                {
                    currentTarget.Body.TriggerAnimation(fxSettings.onHitAnimation); // Play the animation at the end
                }

                fxSettings.OnHitSound?.Play(parameters.invoker.Body.transform);
                
                if (fxSettings.onHitPunchEffect)
                {
                    // The offset points from the target towards the invoker and is 1.75 to 2 units
                    // long. The punch ease moves the body that way and springs it back to rest.
                    Vector3 localPos = (parameters.invoker.Body.transform.position - currentTarget.Body.transform.position).normalized * Random.Range(1.75f, 2f);
                    LeanTween.cancel(currentTarget.Body.gameObject);
                    currentTarget.Body.transform.localPosition = Vector3.zero;
                    LeanTween.moveLocal(currentTarget.Body.gameObject, localPos, 0.25f).setEasePunch();
                }
                
                if (currentTarget != null && fxSettings.targetType == ZeeVfxTargetType.target)
                {
                    currentTarget.Body.TriggerAnimation(BodyBehaviour.AnimationType.Hurt);// Play the animation at the end

                    if (currentTarget.GameData != null)
                    {
                        bool alive = currentTarget.GameData.IsAlive;

                        if (parameters.actionPassData != null && parameters.actionPassData.data != null)
                        {
                            // Looked up by target id alone, without the effectId filter used in
                            // the effect branch.
                            TurnData results = parameters.actionPassData.data.GetLogDataItemByTargetId(currentTarget.GameData.Id);

                            if (results != null)
                            {
                                alive = !results.kill;
                            }
                        }

                        currentTarget.Body.SetAnimationState("IsAlive", alive);

                        if (!alive && playSingleSound && !fxSettings.forceDisableAnyDeathSound)
                        {
                            LeanTween.delayedCall(.35f,
                                () => currentTarget.MetaData.Body.OnDeath?.Play(currentTarget.transform));
                        }
                    }
                }
            }
        });
        
        return Mathf.Max(fxSettings.timeOffset + (fxSettings.ignoreProjectileSpeedDelay ? 0 : endTime), 0);
    }

    /// <summary>
    /// Null entries are skipped because tracked objects may already have been destroyed, which
    /// Unity's null comparison reports as null. Tweens are cancelled before each Destroy so none
    /// keeps driving a destroyed object.
    /// </summary>
    public void KillFx()
    {
        if (_current != null)
        {
            StopCoroutine(_current);
        }

        if (_current != null)
        {
            StopCoroutine(_onHit);
        }

        for (int i = 0; i < _effects.Count; i++)
        {
            if (_effects[i] != null)
            {
                LeanTween.cancel(_effects[i].gameObject);
                Destroy(_effects[i]);
            }
        }

        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    // start and target are the actual creature body references, without the field holders.     
    private void MoveToTarget(ZeeVfxSequenceItem fxSettings, ZeeVfxParams parameters)
    {
        // The running animation and sound start at once; the actual movement happens in the nested
        // coroutine below.
        parameters.invoker.Body.TriggerAnimation(BodyBehaviour.AnimationType.Move);

        // Play Running Sound
        if (parameters.invoker.MetaData.Body.OnRun != null)
        {
            parameters.invoker.MetaData.Body.OnRun.Play(parameters.invoker.Body.transform);
        }
        
        // Runs in four phases: a 0.5 s run to the target's attack point with footsteps, the Attack
        // animation followed by 0.5 s, the character's OnHit sound followed by 0.5 s, then Idle
        // and a hop back over resetTime.
        IEnumerator<WaitForSeconds> MoveEnumerator(CombatCreatureController start, CombatCreatureController target)
        {
            float currentTime = 0;
            Vector3 startPosition = start.Body.transform.position;

            while (currentTime < attackTimeFirstPart)
            {
                currentTime += Time.deltaTime;

                // InverseLerp clamps to 1, so the last frame lands exactly on the attack point
                // even when currentTime overshoots.
                float normalizedTime = Mathf.InverseLerp(0, attackTimeFirstPart, currentTime);

                start.Body.transform.position = Vector3.Lerp(startPosition,
                    target.Body.bodyReferences.attackPoint.position, normalizedTime);

                start.Body.transform.LookAt(target.Body.transform);
                DoSurface(start);

                yield return null;
            }

            start.Body.TriggerAnimation(BodyBehaviour.AnimationType.Attack);
            yield return new WaitForSeconds(attackTimeSecondtPart);           

            // The OnHit sound comes from the character database entry for the body id. A missing
            // entry or sound simply stays silent.
            ZeeData zeeData = Database.Characters.GetCharacter(start.MetaData.BodyId);

            if (zeeData != null && zeeData.OnHit != null)
            {
                zeeData.OnHit.Play(parameters.invoker.Body.transform);
            }

            yield return new WaitForSeconds(0.5f);
            start.Body.TriggerAnimation(BodyBehaviour.AnimationType.Idle);
            // Returns to a zero local position, which is the body's resting spot under its parent.
            from = start.Body.transform.localPosition;
            to = Vector3.zero;
            obj = start.Body.gameObject;

            // Drives OnValueUpdate from 0 to 1 over resetTime.
            LeanTween.value(start.Body.gameObject, OnValueUpdate, 0, 1, resetTime);
        }
        
        StartCoroutine(MoveEnumerator(parameters.invoker, parameters.targets[0]));
    }

    /// <summary>
    /// Lerps from the start to the rest position while adding a vertical arc that peaks 2 units up
    /// halfway through. Example: value 0.25 adds y 1, 0.5 adds y 2, 0.75 adds y 1, and 1 ends
    /// exactly at to.
    /// </summary>
    private void OnValueUpdate(float value)
    {
        float y = 2.0f;
        Vector3 final = new Vector3(0, 0, 0);
        if (value <= 0.5f)
        {
            final.y = Mathf.Lerp(0, y, value * 2);
        }
        else
        {
            final.y = Mathf.Lerp(y, 0, (value - 0.5f) * 2);
        }
        obj.transform.localPosition = Vector3.Lerp(from, to, value) + final;
    }

    private void TriggerAnimations(ZeeVfxTargetType targetType, BodyBehaviour.AnimationType anim, ZeeVfxParams parameters)
    {
        if (targetType == ZeeVfxTargetType.invoker)
        {
            parameters.invoker.Body.TriggerAnimation(anim);
        }
        else
        {
            // Every target is animated, whatever the anchor type other than invoker.
            for (int i = 0; i < parameters.targets.Count; i++)
            {                
                parameters.targets[i].Body.TriggerAnimation(anim);                
            }            
        }
    }

    /// <summary>
    /// Resolves the anchor, adds the unscaled random offset, optionally flattens y, then adds the
    /// offset. Example: anchor (3, 1.2, 5), ignoreVerticalPosition set and offset (0, 0.5, 0) give
    /// (3, 0.5, 5), because flattening happens before the offset is added.
    /// </summary>
    private Vector3 GetTargetPosition(ZeeVfxSequenceItem vfxItem, ZeeVfxParams parameters, CombatCreatureController combatCreature, WorldTile worldTile, TeamType type)
    {
        Vector3 position = Vector3.zero;
        Vector3 offset = Vector3.zero;

        switch (vfxItem.targetType)
        {
            case ZeeVfxTargetType.targetTeam:
                // The opposing team's anchor: a TeamB caster gets the TeamA anchor, and any other
                // team gets TeamB.
                position = (type == TeamType.TeamB) ? worldTile.positions.TeamA.transform.position : worldTile.positions.TeamB.transform.position;
                offset = vfxItem.endPositionOffset;
                break;
            case ZeeVfxTargetType.friendlyTeam:
                // The caster's own team anchor, chosen the opposite way from targetTeam.
                position = (type == TeamType.TeamB) ? worldTile.positions.TeamB.transform.position : worldTile.positions.TeamA.transform.position;
                offset = vfxItem.positionOffset;
                break;
            case ZeeVfxTargetType.target:
                switch (vfxItem.targetTypeSpecial)
                {
                    case ZeeVfxTargetTypeSpecial.direct:
                        // Uses the controller's own transform rather than its Body, which moves
                        // during runs and hops.
                        position = combatCreature.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.projectileSpawn:
                        position = combatCreature.Body.bodyReferences.Ability1Spawn.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.hitPoint:
                        position = combatCreature.Body.bodyReferences.OnHitPoint.transform.position;
                        break;
                }
                offset = vfxItem.endPositionOffset;
                break;
            case ZeeVfxTargetType.custom:
                switch (vfxItem.targetTypeSpecial)
                {
                    case ZeeVfxTargetTypeSpecial.direct:
                        position = combatCreature.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.projectileSpawn:
                        position = combatCreature.Body.bodyReferences.Ability1Spawn.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.hitPoint:
                        position = combatCreature.Body.bodyReferences.OnHitPoint.transform.position;
                        break;
                }
                offset = vfxItem.positionOffset;
                break;
            case ZeeVfxTargetType.invoker:
                switch (vfxItem.targetTypeSpecial)
                {
                    case ZeeVfxTargetTypeSpecial.direct:
                        position = parameters.invoker.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.projectileSpawn:
                        position = parameters.invoker.Body.bodyReferences.Ability1Spawn.transform.position;
                        break;
                    case ZeeVfxTargetTypeSpecial.hitPoint:
                        position = parameters.invoker.Body.bodyReferences.OnHitPoint.transform.position;
                        break;
                }
                offset = vfxItem.positionOffset;
                break;
            default:
                // Reached only for enum values outside the named cases, which fall back to the
                // invoker's Ability1Spawn point.
                position = parameters.invoker.Body.bodyReferences.Ability1Spawn.transform.position;
                offset = vfxItem.positionOffset;
                break;
        }

        position += vfxItem.randomizeEndPosition ? Random.insideUnitSphere : Vector3.zero;

        if (vfxItem.ignoreVerticalPosition)
        {
            position.y = 0;
        }

        return position + offset;
    }

    /// <summary>
    /// Called once per frame during the move lerp. The cooldown counts down by frame time and, once
    /// it reaches zero, a non-flying creature gets a pooled footstep and a surface sound. For
    /// flying creatures the cooldown just keeps counting down.
    /// </summary>
    private void DoSurface(CombatCreatureController controller)
    {
        surfaceCooldown -= Time.deltaTime;

        if (surfaceCooldown > 0)
        {
            return;
        }

        if (!controller.Body.isFlying)
        {
            Vector3 position = controller.transform.position;

            WorldTile tile = null;
            // Without a CombatManager, the tile comes from the launcher's playing field instead of
            // the manager's last tile.
            if (CombatManager.Instance == null)
            {
                tile = ZeeVfxLauncher.Instance._playingField.currentTile;
            }
            else
            {
                tile = CombatManager.Instance.tileManager.GetTile(CombatManager.Instance.LastTile);
            }

            FootstepToId worldFootstep = GameManager.Database.prefabDatabase.GetFootstepPrefab(tile.surface);

            if (worldFootstep != null && !String.IsNullOrEmpty(worldFootstep.poolingId))
            {
                Pooling.GetObject(worldFootstep.poolingId).transform.position = position;
            }
           
            Database.Audio.PlaySurfaceSound(tile.surface, controller.Body.transform.position);

            if (worldFootstep != null)
            {
                // The next footstep waits spawnOffset seconds, with a 0.02 s floor. Example:
                // spawnOffset 0.1 at 60 fps (about 0.0167 s per frame) gives a footstep every 6
                // frames.
                surfaceCooldown = Mathf.Max(worldFootstep.spawnOffset, 0.02f);
                return;
            }
            
            // Used when the surface has no footstep entry; the sound still plays every 0.15 s.
            surfaceCooldown = 0.15F;
        }
    }

    #endregion
}
