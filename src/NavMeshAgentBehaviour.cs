/*
 * Drives a creature's movement through a parent NavMeshAgent and keeps its Move/Idle animation
 * triggers and footstep effects in step with that motion. OnUpdate has to be called from outside
 * each frame; it runs Move, which infers motion from position changes between calls and falls back
 * to Idle after about 0.1 seconds of standing still. Click and server inputs only set agent
 * destinations, while WASD moves the agent directly and sets the animation and footsteps itself.
 * The surface type comes from trigger colliders tagged Surface and selects footstep prefabs and
 * sounds, throttled by a shared cooldown.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshAgentBehaviour : MonoBehaviour
{
    public enum WorldSurfaceType
    {
        None = 0,
        Water = 1,
        Sand = 2,
        Grass = 3,
        Wood = 4,
        Concrete = 5,
    }

    /// <summary>
    /// Seconds until the next footstep may spawn; zero or below means ready. It is counted down in
    /// OnUpdate.
    /// </summary>
    private float surfaceCooldown = -1f;
    WorldSurfaceType lastSurface = WorldSurfaceType.Grass;

    private WorldCreatureController creatureController;
    private bool runAnimationStarted = false;
    private bool isIdling = false;
    private bool isWalking = false;
    private float timer = 0f;
    public NavMeshAgent Agent { get; private set; }

    /// <summary>
    /// Last animation trigger sent, so SetTrigger fires only on a change rather than every frame.
    /// </summary>
    private BodyBehaviour.AnimationType lastAnimation = BodyBehaviour.AnimationType.Idle;
    private void Awake()
    {
        Agent = GetComponentInParent<NavMeshAgent>();
        creatureController = GetComponentInParent<WorldCreatureController>();
        lastSurface = WorldSurfaceType.Grass;
    }

    public void OnUpdate()
    {
        if (Agent != null)
        {
            Move();
        }

        if (surfaceCooldown > 0f)
        {
            surfaceCooldown -= Time.deltaTime;
        }
    }

    public void InstantTeleport(Vector3 pos)
    {
        // Warp relocates the agent without pathing, and the controller's transform is set too so
        // both agree on the position.
        Agent.Warp(pos);
        creatureController.transform.position = pos;
    }

    /// <summary>
    /// Event raised when the player wants to move the creature using mouse click
    /// and the NavigationManager determined a CreatureController as valid target. 
    /// </summary>
    public void OnWalkMouseClick(Vector3 target)
    {
        isWalking = true;
        Agent.SetDestination(target);
    }

    public void OnWASDlocalWalk(Vector3 direction)
    {
        isWalking = true;
        Agent.Move(direction);

        // LookRotation is skipped for a zero direction, so the current facing is kept while
        // standing still.
        if (direction != Vector3.zero)
        {
            Agent.transform.rotation = Quaternion.LookRotation(direction);
        }

        if (lastAnimation != BodyBehaviour.AnimationType.Move)
        {
            creatureController.Body.Animator.SetTrigger(BodyBehaviour.AnimationType.Move.ToString());
            lastAnimation = BodyBehaviour.AnimationType.Move;
        }
        
        PerformSurfaceLogic();
    }

    public void OnStopMoving()
    {
        if (lastAnimation != BodyBehaviour.AnimationType.Idle)
        {
            creatureController.Body.Animator.SetTrigger(BodyBehaviour.AnimationType.Idle.ToString());
            lastAnimation = BodyBehaviour.AnimationType.Idle;
        }
    }

    /// <summary>
    /// Event raised when the creature lands on a jump, that is being a target to cancel.
    /// </summary>
    public void CancelMovement()
    {
        // While AffectedBy is set, the current path is left intact.
        if (creatureController.AffectedBy != null)
        {
            // ignore.
            return;
        }

        Agent.ResetPath();
    }

    public void OnReceivedPositionFromServer(float x, float y, float z)
    {
        if (creatureController.IsLocalCreature)
        {
            // Ignore for now.
            // No need to update locally.
            return;
        }

        Agent.SetDestination(new Vector3(x, y, z));
    }

    private Vector3 latestPosition;
    private float cooldown = 0f;
    private void Move()
    {
        if (creatureController == null || creatureController.Body == null) return;
        
        // Motion is judged against the position stored on the previous call, so the first call
        // compares against Vector3.zero; a set AffectedBy counts as not moving.
        bool isVisiblyMoving = latestPosition != transform.position && creatureController.AffectedBy == null;

        if (creatureController.IsLocalCreature)
        {
            if (MainManager.Instance.navigationManager.isMovingWasd)
            {
                // local creature, with WASD controlling there is no need for performing these checks.
                return;
            }
        }

        // update latest position BEFORE checking for moves.
        latestPosition = transform.position;
        if (isVisiblyMoving)
        {
            cooldown = 0f;
            if (lastAnimation != BodyBehaviour.AnimationType.Move)
            {
                creatureController.Body.Animator.SetTrigger(BodyBehaviour.AnimationType.Move.ToString());
                lastAnimation = BodyBehaviour.AnimationType.Move;
            }
            PerformSurfaceLogic(); // performing surface visual updates
        }
        else
        {
            // Idle is triggered once, when cooldown crosses 0.1 seconds; at 60 fps that takes
            // roughly six still frames. Any visible motion resets it to zero.
            if (cooldown < 0.1f)
            {
                cooldown += Time.deltaTime;
                if (cooldown >= 0.1f)
                {
                    OnStopMoving();
                }
            }
        }
    }

    private void PerformSurfaceLogic()
    {
        // Footsteps need a known surface, an expired cooldown and a body that is not flying.
        if (lastSurface != WorldSurfaceType.None && surfaceCooldown <= 0f && !creatureController.Body.isFlying) // must not be flying.
        {
            bool isSomeoneElse = creatureController != MainManager.Instance.navigationManager.Controller;
            // The controller held by the navigation manager always passes; other creatures pass
            // only when Range(0, 10) returns 0, one chance in ten.
            if (!isSomeoneElse || UnityEngine.Random.Range(0, 10) <= 0) // Only spawn the surface sometimes...
            {
                var footstepData = GameManager.Database.prefabDatabase.GetFootstepPrefab(lastSurface);
                if (footstepData != null && !String.IsNullOrEmpty(footstepData.poolingId))
                {
                    var clone = Pooling.GetObject(footstepData.poolingId);
                    clone.transform.position = transform.position;
                }

                if (footstepData != null)
                {
                    // Cooldown is the prefab's spawnOffset but at least 0.02 seconds; for example
                    // 0.01 gives 0.02, and 0.3 stays 0.3.
                    surfaceCooldown = Mathf.Max(footstepData.spawnOffset, 0.02f);
                }
                else
                {
                    surfaceCooldown = 0.15f;
                }
                
                if (!isSomeoneElse) // Only own player for sound..
                {
                    Database.Audio.PlaySurfaceSound(lastSurface, transform.position);
                }
            }
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // lastSurface keeps its value after leaving a surface, because the exit handler does
        // nothing.
        if (other.gameObject.CompareTag("Surface"))
        { 
            var surface = other.gameObject.GetComponent<Surface>();
            if (surface != null)
            {
                lastSurface = surface.surfaceType;
            }
        }
    }
    
    private void OnTriggerStay(Collider other)
    {
    }
    
    private void OnTriggerExit(Collider other)
    {
    }
}
