using UnityEngine;

/// <summary>
/// Full-screen cover that survives scene loads: FadeOutView covers the view before a scene change,
/// FadeInView reveals it again. While the view is covered the cover blocks clicks.
/// </summary>
public class Fader : MonoBehaviour
{
    public static Fader Instance { get; private set; }

    [SerializeField] private CanvasGroup canvasGroup;

    /// <summary>
    /// Black layer shown under the cover only for fades that ask for a blackout.
    /// </summary>
    [SerializeField] private GameObject blackout;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Reveals the view: the cover's alpha goes to 0 over duration seconds, or at once when
    /// immediate is set.
    /// </summary>
    public void FadeInView(bool immediate, float duration)
    {
        Fade(0f, immediate ? 0f : duration);
    }

    /// <summary>
    /// Covers the view: the cover's alpha goes to 1 over duration seconds, or at once when
    /// immediate is set.
    /// </summary>
    public void FadeOutView(bool immediate, float duration = 0.25f, bool useBlackout = false)
    {
        blackout.SetActive(useBlackout);

        Fade(1f, immediate ? 0f : duration);
    }

    /// <summary>
    /// A new fade cancels one in progress and starts from the current alpha.
    /// </summary>
    private void Fade(float target, float duration)
    {
        LeanTween.cancel(canvasGroup.gameObject);
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.blocksRaycasts = true;

        if (duration <= 0f)
        {
            SetDone(target);
            return;
        }

        LeanTween.alphaCanvas(canvasGroup, target, duration).setIgnoreTimeScale(true).setOnComplete(() => SetDone(target));
    }

    private void SetDone(float target)
    {
        canvasGroup.alpha = target;
        bool covered = target > 0f;
        canvasGroup.blocksRaycasts = covered;
        // A revealed view hides the cover so it cannot catch clicks or show up in the view.
        canvasGroup.gameObject.SetActive(covered);
    }
}
