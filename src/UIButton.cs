/*
 * Turns left-button pointer events on a UI element into button behaviour: a press shrinks the
 * content child to 95% scale, the release restores it, and the click plays a sound and a haptic
 * impact and invokes onClick while the button is interactable. When CanHold is set, the press time
 * is stored and compared at release, and a press held longer than holdReactionTime seconds invokes
 * onPointerUp. It also sets didHoldToAction, so the click that follows that release runs no click
 * action. Clicks on an uninteractable button give an error haptic and an optional warning message
 * instead.
 */
using TapticPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UIButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public string buttonId;

    [SerializeField] private Transform _content;

    [SerializeField] private TextMeshProUGUI mainText;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private ImpactFeedback _hapticFeedback;
    [SerializeField] private bool useCustomButtonSound;
    [SerializeField] private bool disableClickAnimation;
    [SerializeField] private AudioData customButtonSound;

    public UnityEvent onClick;
    [Tooltip("If enabled, adds hold function. holding button for some time will invoke different action")]
    [SerializeField] private bool CanHold;
    [SerializeField] private float holdReactionTime = 1f;
    public UnityEvent onPointerUp;

    [SerializeField] private bool _interactable = true;
    [SerializeField] private string _uninteractableMessage;

    private long startTime = -1;
    private bool didHoldToAction;

    private void Awake()
    {
        // Awake replaces any serialized _content with the first child when one exists, so the
        // press-scale animation applies to that child rather than to the button itself.
        if (transform.childCount > 0)
        {
            _content = transform.GetChild(0);
        }
    }

    public virtual void OnPointerClick(PointerEventData data)
    {
        if (data.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // This check comes before the global notification, so a button with a null onClick also
        // skips the AnyUIButtonClick broadcast.
        if (onClick == null)
        {
            return;
        }

        // The broadcast runs for interactable and uninteractable clicks alike, and also for the
        // click that follows a hold.
        GameManager.AnyUIButtonClick?.Invoke(buttonId);

        if (IsInteractable && !didHoldToAction)
        {
            if (useCustomButtonSound)
            {
                if (customButtonSound != null)
                {
                    customButtonSound.Play();
                }
            }
            else
            {
                if (DatabaseInstance.Instance != null)
                {
                    if (Database.Audio.UIClick != null)
                    {
                        Database.Audio.UIClick.Play();
                    }
                }
            }

            TapticManager.Impact(_hapticFeedback);
            onClick.Invoke();
        }
        else if (!didHoldToAction)
        {
            TapticManager.Notification(NotificationFeedback.Error);
            if (!string.IsNullOrEmpty(_uninteractableMessage))
            {
                GameManager.AddSystemMessage(_uninteractableMessage, SystemMessages.MessageType.warning);
            }
        }

        // Cleared after every left click so that a hold affects only the click in its own gesture.
        didHoldToAction = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // Also cleared at every press, so a hold flag left by an earlier gesture cannot suppress
        // the click of this one.
        didHoldToAction = false;
        if (CanHold)
        {
            startTime = TimeUtility.GetCurrentTimestamp();
        }

        if (_content != null && !disableClickAnimation)
        {
            _content.localScale = Vector3.one * 0.95f;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // The difference is compared against holdReactionTime times 1000, so the timestamps are
        // treated as milliseconds: with the default of 1, a press longer than 1000 counts as a
        // hold.
        if (CanHold && TimeUtility.GetCurrentTimestamp() - startTime > holdReactionTime * 1000)
        {
            onPointerUp?.Invoke();
            didHoldToAction = true;
        }

        if (_content != null && !disableClickAnimation)
        {
            _content.localScale = Vector3.one;
        }
    }

    public TextMeshProUGUI Title
    {
        get => mainText;
        set => mainText = value;
    }

    public CanvasGroup MainCanvasGroup => canvasGroup;

    public bool IsInteractable
    {
        get => _interactable;
        set => _interactable = value;
    }

    /// <summary>
    /// The message is stored only when disabling, with the alpha set to transparency (0.5 by
    /// default); enabling restores full alpha and leaves the stored message in place.
    /// </summary>
    public void SetInteractionState(bool interactable, float transparency = 0.5f, string message = null)
    {
        IsInteractable = interactable;
        if (interactable)
        {
            canvasGroup.alpha = 1f;
        }
        else
        {
            canvasGroup.alpha = transparency;
            _uninteractableMessage = message;
        }
    }

    public void SetAlpha(float transparency= 0.5f)
    {
        canvasGroup.alpha = transparency;
    }

    public void PopupBackHack()
    {
        GetComponentInParent<PopupView>().Back();
    }
}
