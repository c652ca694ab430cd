/*
 * Turns player input into movement, interaction and camera zoom for the local player's active
 * world creature. Handlers subscribed to the global input manager mostly set flags, and
 * FixedUpdate does the work each physics step. It moves the creature by WASD, runs a hover raycast
 * through the companion HoveringController, repeats click-to-walk while the move button is held,
 * and sends the position to the server when the creature has drifted from the last server state.
 * Clicks and holds share OnUpdateMousePosition, where a 0.2 second cooldown limits how often a new
 * walk target is taken. SelectActiveZee(WorldCreatureController) has to run first, since it
 * supplies the creature, its agent and its server schema.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using DamageNumbersPro;
using UnityEngine.Events;
using Colyseus.Schema;
using UnityEngine.InputSystem;
using Phantom;

[RequireComponent(typeof(HoveringController))]
public class NavigationController : MonoBehaviour
{
    HoveringController hoveringCtrl;
    /// <summary>
    /// Raised with the creature id after SelectActiveZee(string) changes the active creature.
    /// </summary>
    public static UnityEvent<string> ActiveWorldCreatureChanged = new UnityEvent<string>();

    public delegate void MouseClick(Vector2 pos);
    /// <summary>
    /// Invoked with the pointer's screen position by MouseSelectPerformed.
    /// </summary>
    public static MouseClick OnSelect;

    /// <summary>
    /// Cleared after a walk target is taken, or after the pointer hits a creature that cannot be
    /// picked. It is set again when the cooldown timer runs out, so unforced walk targets are taken
    /// at most about every 0.2 seconds.
    /// </summary>
    bool canSelect = true;
    const float cooldown = 0.2f;

    public WorldCreatureController Controller => CreatureController;
    public MainViewCameraController cameraController;
    public Camera cam;
    [SerializeField] WorldCreatureController CreatureController;
    private LobbyPlayer lobbyUserSchema;
    [SerializeField] NavMeshAgent Agent;
    /// <summary>
    /// Counts down the selection cooldown; positionUpdateTimeCounter below throttles position
    /// checks to one every 0.1 seconds.
    /// </summary>
    private float timer;
    /// <summary>
    /// True while the mouse-move button is held, which lets the fixed-update loop keep retargeting
    /// the walk.
    /// </summary>
    private bool isHoldingMovement;
    private float positionUpdateTimeCounter;


    Coroutine zoomCoroutine;
    /// <summary>
    /// While a pinch is active, the pointer raycast is skipped altogether.
    /// </summary>
    bool isZooming;
    float distance;
    /// <summary>
    /// False until the pinch coroutine has read one finger distance, so its first frame only
    /// records a baseline.
    /// </summary>
    bool distanceSet;
    float zoomSpeed = 4f;
    /// <summary>
    /// Reused movement marker, created on the first walk and hidden again 2.5 seconds after each
    /// walk target.
    /// </summary>
    private TargetPointer lastTarget;

    private void OnEnable()
    {
        GlobalInputManager.MouseMovement += OnMouseMovement;
        GlobalInputManager.MouseMovementCanceled += OnMouseMovementCanceled;
        GlobalInputManager.MovementWASD += MovementWasd;
        GlobalInputManager.MovementWASDCanceled += MovementWasdCanceled;
        GlobalInputManager.WorldClick += OnWorldClick;
        GlobalInputManager.MouseScrollPerformed += MouseScrollPerformed;
        GlobalInputManager.MouseScrollCancelPerformed += MouseScrollCancelPerformed;
        GlobalInputManager.OnSecondTouchStarted += OnSecondTouchStarted;
        GlobalInputManager.OnSecondTouchEnded += OnSecondTouchEnded;
        canSelect = true;
    }

    private void OnDisable()
    {
        GlobalInputManager.MouseMovement -= OnMouseMovement;
        GlobalInputManager.MouseMovementCanceled -= OnMouseMovementCanceled;
        GlobalInputManager.MovementWASD -= MovementWasd;
        GlobalInputManager.MovementWASDCanceled -= MovementWasdCanceled;
        GlobalInputManager.WorldClick -= OnWorldClick;
        GlobalInputManager.MouseScrollPerformed -= MouseScrollPerformed;
        GlobalInputManager.MouseScrollCancelPerformed -= MouseScrollCancelPerformed;
        GlobalInputManager.OnSecondTouchStarted -= OnSecondTouchStarted;
        GlobalInputManager.OnSecondTouchEnded -= OnSecondTouchEnded;
        canSelect = true;
        // The end of a pinch is no longer heard, so zooming stops here.
        isZooming = false;
    }

    /// <summary>
    /// Indicates whether the zee is currently being moved via WASD
    /// </summary>
    public bool isMovingWasd { get; private set; } = false;
    /// <summary>
    /// Moves the creature one physics step in the camera-relative direction of the held keys.
    /// Nothing happens while the creature is affected by some object, and releasing all keys stops
    /// it. With an agent speed of 3.5 and a fixed step of 0.02 seconds, each step is 0.07 units.
    /// </summary>
    void OnUpdateWasd()
    {
        if (!isMovingWasd) return;
        if (CreatureController.AffectedBy != null) return;

        var vec = GlobalInputManager.wasd.ReadValue<Vector2>();
        if (vec == Vector2.zero)
        {
            CreatureController.navMeshBehaviour.OnStopMoving();
            return;
        }

        Vector3 moveDir = GetWorldMovementDirection(vec);
        Vector3 moveStep = moveDir.normalized * Controller.navMeshBehaviour.Agent.speed * Time.fixedDeltaTime;
        CreatureController.navMeshBehaviour.OnWASDlocalWalk(moveStep);
    }

    /// <summary>
    /// Only the sign of each axis is used, so a diagonal gives forward plus right at equal weight;
    /// the caller normalizes the sum.
    /// </summary>
    private Vector3 GetWorldMovementDirection(Vector3 moveDir)
    {
        var cameraTransform = cam.transform;

        // Flatten camera forward and right on the world XZ plane (y = 0)
        Vector3 camForward = cameraTransform.forward;
        camForward.y = 0;
        camForward = camForward.normalized;

        Vector3 camRight = cameraTransform.right;
        camRight.y = 0;
        camRight = camRight.normalized;

        // Calculate movement direction relative to camera angle
        var direction = Vector3.zero;
        // W/S is forward/back — use y component
        if (moveDir.y != 0)
            direction += moveDir.y > 0 ? camForward : -camForward;
        // A/D is left/right — use x component
        if (moveDir.x != 0)
            direction += moveDir.x > 0 ? camRight : -camRight;

        return direction;
    }

    /// <summary>
    /// Only raises the flag; the movement itself happens in FixedUpdate.
    /// </summary>
    private void MovementWasd(InputAction.CallbackContext ctx)
    {
        // A check to see if it's a keyboard key. ignore
        if (GlobalInputManager.IsMouseMovement)
            return;

        // if any popup is open, ignore.
        if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        if (UIMain.Instance.ChatInputContainer.IsFocusedToChat) return;

        isMovingWasd = true;
    }

    /// <summary>
    /// Stops the agent only if WASD movement was active, so releasing keys that were ignored, for
    /// example during a popup, does not cancel a click-to-walk path.
    /// </summary>
    private void MovementWasdCanceled(InputAction.CallbackContext ctx)
    {
        if (isMovingWasd)
        {
            isMovingWasd = false;

            CreatureController.navMeshBehaviour.CancelMovement();
        }
    }

    private void OnSecondTouchEnded(InputAction.CallbackContext ctx)
    {
        isZooming = false;
        if (zoomCoroutine != null)
            StopCoroutine(zoomCoroutine);
    }

    /// <summary>
    /// Starts pinch zooming. distanceSet is reset so the coroutine takes a fresh baseline distance.
    /// </summary>
    private void OnSecondTouchStarted(InputAction.CallbackContext ctx)
    {
        if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        isZooming = true;
        distanceSet = false;

        zoomCoroutine = StartCoroutine(ZoomDetection());
    }

    /// <summary>
    /// Walks toward the pointer at once, past the cooldown, and leaves further updates to the
    /// fixed-update loop while the button stays held. It also ends any WASD movement.
    /// </summary>
    void OnMouseMovement(InputAction.CallbackContext ctx)
    {
        if (!GlobalInputManager.IsMouseMovement)
            return;

        if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        OnUpdateMousePosition(true, false, true);
        isHoldingMovement = true;
        isMovingWasd = false;
    }

    void OnMouseMovementCanceled(InputAction.CallbackContext ctx)
    {
        if (!GlobalInputManager.IsMouseMovement)
            return;

        isHoldingMovement = false;
    }

    void OnWorldClick(InputAction.CallbackContext ctx)
    {
        if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        // A click only interacts: updateForMovement is false, so hits without a WorldObject are
        // ignored and the walk branch is never reached. It is forced past the cooldown.
        OnUpdateMousePosition(false, true, true);
    }
    void Awake()
    {
        hoveringCtrl = GetComponent<HoveringController>();
    }
    /// <summary>
    /// Method to call on a single frame basis.
    /// Checks for every update for mouse movement and inputs.
    /// </summary>
    public void FixedUpdate()
    {
        if (isMovingWasd)
        {
            OnUpdateWasd();
        }

        bool forceUpdate = false;
        // When the cooldown runs out, selection is allowed again and one movement update is forced
        // this step.
        if (timer > 0)
        {
            timer -= Time.fixedDeltaTime;
            if (timer <= 0)
            {
                canSelect = true;
                forceUpdate = true;
            }
        }

        // Runs every step for hovering; movement only follows while the move button is held.
        OnUpdateMousePosition(forceUpdate, false, false, true);

        // Position checks happen at most every 0.1 seconds, counted down in fixed steps.
        if (positionUpdateTimeCounter > 0)
        {
            positionUpdateTimeCounter -= Time.fixedDeltaTime;
            return;
        }


        // this is my cached newest schema
        // only reach here after the first time we apply the schema.
        if (CreatureController != null && lobbyUserSchema != null && !lobbyUserSchema.isInCart)
        {
            // only send to the server if a change was done locally
            var isDetectedPositionChange =
                Vector3.Distance(CreatureController.transform.position, new Vector3(lobbyUserSchema.x, lobbyUserSchema.y, lobbyUserSchema.z)) >= 0.1f;

            if (isDetectedPositionChange)
                GameManager.Connection.SendPosition(this.CreatureController.transform.position);
        }

        positionUpdateTimeCounter = 0.1f;
    }

    /// <summary>
    /// Each frame compares the distance between two touches with the last frame's. A growing
    /// distance lowers CurrentZoom and a shrinking one raises it, by diff / 100 * 0.1, so a 20
    /// pixel change moves the zoom by 0.02; changes of 0.05 or less are ignored. InverseLerp over 0
    /// to 1 clamps the result into that range. The loop runs until OnSecondTouchEnded stops it and
    /// pauses while a popup is open.
    /// </summary>
    IEnumerator ZoomDetection()
    {
        float prevdistance = 0f;
        while (true)
        {
            if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            {
                yield return null;
                continue;
            }

            // create vector2 of direction for each finger
            var touchPad1 = GlobalInputManager.touch0Position.ReadValue<Vector2>();
            var touchPad2 = GlobalInputManager.touch1Position.ReadValue<Vector2>();

            distance = Vector2.Distance(touchPad1, touchPad2);

            if (distanceSet)
            {
                if (distance > prevdistance)
                {
                    // Code for detection of pinch IN
                    var diff = Mathf.Abs(distance - prevdistance);
                    if (diff > 0.05f)
                    {
                        var calculatedZoom = diff / 100 * 0.1f * -1;
                        var zoomResult = Mathf.InverseLerp(0f, 1f, cameraController.CurrentZoom + (calculatedZoom));
                        cameraController.SetCameraZoom(zoomResult);
                    }
                }
                if (distance < prevdistance)
                {
                    // Code for detection of pinch OUT
                    var diff = Mathf.Abs(distance - prevdistance);
                    if (diff > 0.05f)
                    {
                        var calculatedZoom = diff / 100 * 0.1f;
                        var zoomResult = Mathf.InverseLerp(0f, 1f, cameraController.CurrentZoom + (calculatedZoom));
                        cameraController.SetCameraZoom(zoomResult);
                    }
                }
            }
            prevdistance = distance;
            distanceSet = true;
            yield return null;
        }
    }

    public void MouseScrollPerformed(InputAction.CallbackContext ctx)
    {
        if (GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        // Scrolling up lowers the zoom value and scrolling down raises it. A raw scroll of 120
        // gives -1.2, which passes the 0.1 threshold, and adds -0.12 before clamping to 0..1. Raw
        // values of 10 or less are ignored.
        float scrollDelta = -ctx.ReadValue<Vector2>().y / 100;
        if (Mathf.Abs(scrollDelta) > 0.1f)
        {
            var newScrollValue = scrollDelta * .1f;
            var zoomResult = Mathf.InverseLerp(0f, 1f, cameraController.CurrentZoom + newScrollValue);
            cameraController.SetCameraZoom(zoomResult);
        }
    }

    public void MouseScrollCancelPerformed(InputAction.CallbackContext ctx)
    {

    }

    public void MouseSelectPerformed(InputAction.CallbackContext ctx)
    {
        OnSelect?.Invoke(GlobalInputManager.GetScreenPosition());
    }

    public void MouseSelectEnded(InputAction.CallbackContext ctx)
    {

    }

    /// <summary>
    /// If the avatar does not exist, or it's currently used by a pickup
    /// (an event animation that makes the avatar dance when you find a custom event):
    /// we don't want to accept any new movements.
    /// </summary>
    private bool ActiveAgentExists()
    {
        // The creature also has to be the local one.
        if (Agent == null || CreatureController.isUsedByWorldObject || !CreatureController.IsLocalCreature)
            return false;

        return true;
    }

    /// <summary>
    /// Holds at most five hits. The raycast reuses it, so only the first results entries are
    /// current.
    /// </summary>
    RaycastHit[] allRays = new RaycastHit[5];
    /// <summary>
    /// Shared by hovering, held movement and clicks. The hover update runs first whenever something
    /// is hit and no popup is open; the later checks decide whether this call may also walk or
    /// interact. forced skips the cooldown, and calls from the update loop only go on while the
    /// move button is held.
    /// </summary>
    public void OnUpdateMousePosition(bool updateForMovement, bool updateForClick, bool forced = false, bool comesFromUpdateLoop = false)
    {
        if (isZooming || cam == null) return;

        Vector2 touchPos = GlobalInputManager.GetScreenPosition();
        var camRay = cam.ScreenPointToRay(touchPos);

        int results = Physics.RaycastNonAlloc(camRay, allRays);
        if (results > 0 && !GameManager.CommonUI.Popups.AnyPopupIsOpen)
        {
            hoveringCtrl.RayHoveringUpdate(allRays, cam, results);
        }

        if (!isHoldingMovement & comesFromUpdateLoop)
            return;

        if (!updateForMovement && !updateForClick)
            return;

        if (!canSelect && !forced)
            return;

        if (CombatInputManager.IsOverUI())
        {
            return;
        }

        if (results <= 0)
            return;

        Vector3 targetWorldPos = Vector3.zero;
        bool isBeingHit = false;
        WorldObject hitObject = null;

        float hitDistance = -1;
        // Because the cooldown starts here, any call that gets this far, even one that finds
        // nothing usable, delays the next unforced selection by 0.2 seconds.
        timer = cooldown;
        int i = 0;

        bool doesItInteract = false;

        foreach (RaycastHit rayhit in allRays)
        {
            if (i >= results) continue;
            i++;

            float dist = Vector3.Distance(rayhit.point, cam.transform.position);

            // Hitting the player's own creature, a non-local creature, or any creature once
            // selection is blocked keeps selection blocked for the rest of the cooldown and skips
            // that hit.
            var otherCreature = rayhit.transform.GetComponent<WorldCreatureController>();
            if (otherCreature != null)
            {
                if (this.CreatureController == otherCreature || !canSelect || !otherCreature.IsLocalCreature)
                {
                    canSelect = false;
                    continue;
                }
            }
            if (!ActiveAgentExists())
                continue;

            var miscObject = rayhit.transform.GetComponent<WorldObject>();

            // Recorded before props are skipped. If any hit carries an InteractableObject, the
            // walk branch below does nothing.
            if (rayhit.transform.GetComponent<InteractableObject>())
                doesItInteract = true;

            if (rayhit.transform.GetComponent<PropCatcher>() != null || miscObject is Prop)
                continue;

            WorldObject obstacle = rayhit.transform.GetComponent<WorldObject>();
            Vector3 clickPosition = rayhit.point;

            // Hits without a WorldObject, such as plain ground, are only candidates when walking.
            if (obstacle == null && !updateForMovement)
                continue;

            if (hitDistance.Equals(-1) || (hitDistance > dist))
            {
                hitObject = obstacle;
                targetWorldPos = clickPosition;
                hitDistance = dist;
                isBeingHit = true;
            }
        }

        // On a click with an interactable nearest hit, OnInteract is used within 5 units and
        // OnInteractLongRange beyond that. A click from outside the update loop also ends a held
        // movement.
        var clickObj = hitObject as InteractableObject;
        if (clickObj != null && this.CreatureController != null && updateForClick)
        {
            if (IsInInteractionRange(hitObject))
            {
                clickObj.OnInteract(this.CreatureController);
            }
            else
            {
                clickObj.OnInteractLongRange(this.CreatureController);
            }

            if (!comesFromUpdateLoop)
            {
                isHoldingMovement = false;
            }
        }
        else if (isBeingHit && updateForMovement)
        {
            if (doesItInteract)
                return;

            // Walking away releases the creature from an interactable that is affecting it.
            if (this.CreatureController.AffectedBy != null)
            {
                if (this.CreatureController.AffectedBy is InteractableObject obj)
                {
                    obj.RemoveAffectLocally(this.CreatureController);
                }
            }

            canSelect = false;
            CreatureController.navMeshBehaviour.OnWalkMouseClick(targetWorldPos);

            // Cancelling the pending hide first means each new target restarts the 2.5 second
            // timer, so an older call cannot hide the new marker early.
            LeanTween.cancel(this.gameObject);

            if (lastTarget == null)
            {
                lastTarget = Instantiate(Database.Prefabs.MoveTarget);
                lastTarget.transform.position = targetWorldPos + new Vector3(0, 0.05f, 0);
                lastTarget.ShowArrow(CreatureController.MetaData?.CharacterTypeData.id, this.CreatureController);
                lastTarget.gameObject.SetActive(true);
            }
            else
            {
                lastTarget.gameObject.SetActive(true);
                lastTarget.ShowArrow(CreatureController.MetaData?.CharacterTypeData.id, CreatureController);
                lastTarget.transform.position = targetWorldPos + new Vector3(0, 0.05f, 0);
            }

            LeanTween.delayedCall(this.gameObject, 2.5f, () =>
            {
                lastTarget.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Range is the straight distance between the two transforms; exactly 5 units still counts as
    /// in range.
    /// </summary>
    public bool IsInInteractionRange(WorldObject obj)
    {
        if (this.CreatureController == null)
        {
            return false;
        }

        if (Vector3.Distance(this.CreatureController.transform.position, obj.transform.position) > 5f)
        {
            return false;
        }

        return true;
    }

    #region Manage Active Zee

    public void SelectWorldAvatar()
    {
    }

    /// <summary>
    /// Tells the server about the new active creature, mirrors the choice in local user data,
    /// refreshes the team UI and then raises ActiveWorldCreatureChanged. If no owned creature has
    /// that id, the user's creature becomes null.
    /// </summary>
    public void SelectActiveZee(string worldCreatureId)
    {
        GameManager.Connection.ChangeActiveCreature(worldCreatureId);

        GameManager.Data.selectedCreature = worldCreatureId;
        GameManager.Data.UserMeta.creature = GameManager.Data.Creatures.FirstOrDefault(find => find.id == worldCreatureId);
        UIMain.Instance.team.Refresh();
        ActiveWorldCreatureChanged.Invoke(worldCreatureId);
    }

    /// <summary>
    /// Makes this controller drive the given creature, taking its agent, its owner's server schema
    /// for position sync, and the camera target.
    /// </summary>
    public void SelectActiveZee(WorldCreatureController worldCreature)
    {
        Agent = worldCreature.transform.GetComponent<NavMeshAgent>();
        CreatureController = worldCreature;
        lobbyUserSchema = GameManager.LobbyRoomManager.UserReferences[this.CreatureController.userId].schema;
        this.cameraController.AssignTarget(this.CreatureController.gameObject.transform);
    }

    /// <summary>
    /// Places the creature on the nav mesh within 1 unit of the requested position, using area mask
    /// 1. If no point is found, the creature is teleported to (1, 0, 5). A null creature is
    /// ignored.
    /// </summary>
    public void Spawn(WorldCreatureController creature, Vector3 position, bool autoSelect = false)
    {
        if (creature == null)
        {
            return;
        }

        if (NavMesh.SamplePosition(position, out NavMeshHit hit, 1f, 1))
        {
            creature.navMeshBehaviour.InstantTeleport(hit.position);
        }
        else
        {
            ZeeLogger.LogEditor($"can't place on navmesh. position will be vector.zero", positive: false);
            creature.navMeshBehaviour.InstantTeleport(new Vector3(1, 0, 5));
        }

        if (autoSelect)
        {
            SelectActiveZee(creature);
        }
    }
    #endregion
}
