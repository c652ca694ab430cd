/*
 * Moves the object in one of two modes driven by GlobalInputManager events. With mouse movement
 * on, a world click raycasts from the camera and the object glides to the hit point. Otherwise
 * WASD input cancels any click target and moves it along the camera's level forward and right
 * axes. Handlers only set state; Update moves the object each frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class BaloonCtrl : MonoBehaviour
{
    public Transform camForward;

    public float speed = 10f;
    public Camera cam;

    private Vector3 target;
    private bool isMovingToTarget = false;
    private bool isMoving = false;

    private void OnEnable()
    {
        GlobalInputManager.MovementWASD += MovementWasd;
        GlobalInputManager.MovementWASDCanceled += MovementWasdCanceled;
        GlobalInputManager.WorldClick += WorldClick;
    }

    private void WorldClick(InputAction.CallbackContext ctx)
    {
        if (GlobalInputManager.IsMouseMovement == false)
            return;

        Ray ray = cam.ScreenPointToRay(GlobalInputManager.GetScreenPosition());
        // A ray that hits no collider leaves the target and the flag unchanged.
        if (Physics.Raycast(ray, out RaycastHit hit))
        {
            target = hit.point;
            isMovingToTarget = true;
        }
    }

    private void OnDisable()
    {
        GlobalInputManager.MovementWASD -= MovementWasd;
        GlobalInputManager.MovementWASDCanceled -= MovementWasdCanceled;
        GlobalInputManager.WorldClick -= WorldClick;
    }

    private void MovementWasdCanceled(InputAction.CallbackContext context)
    {
        isMoving = false;
    }

    private void MovementWasd(InputAction.CallbackContext context)
    {
        if (GlobalInputManager.IsMouseMovement)
            return;
        // Dropping the click target here keeps the two modes from moving the object at once.
        isMovingToTarget = false;
        isMoving = true;
    }

    void Update()
    {
        // While a popup is open, neither mode advances.
        if (GameManager.Instance != null && GameManager.CommonUI.Popups.AnyPopupIsOpen)
            return;

        // Mouse
        if (isMovingToTarget)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * speed);

            // Stop when reached target
            if (Vector3.Distance(transform.position, target) < Mathf.Epsilon)
            {
                isMovingToTarget = false;
            }
        }

        // WASD
        if (isMoving)
        {
            Vector2 inputVector = GlobalInputManager.wasd.ReadValue<Vector2>();
            if (inputVector == Vector2.zero)
                return;

            Vector3 forwardDir = camForward.transform.forward;
            // Zeroing y before normalizing keeps motion level even when the camera is tilted.
            forwardDir.y = 0;
            forwardDir = forwardDir.normalized;

            Vector3 rightDir = camForward.right;
            rightDir.y = 0;
            rightDir = rightDir.normalized;

            // Only each axis's sign counts, so pressing both axes adds two unit vectors, giving a
            // length of about 1.41.
            Vector3 moveDir = Vector3.zero;
            if (inputVector.y > 0)
                moveDir += forwardDir;
            else if (inputVector.y < 0)
                moveDir -= forwardDir;

            if (inputVector.x > 0)
                moveDir += rightDir;
            else if (inputVector.x < 0)
                moveDir -= rightDir;

            transform.position += moveDir * Time.deltaTime * speed;
        }
    }
}
