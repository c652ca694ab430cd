/*
 * Shows one pop-up message. Initialize sets its colour and text, then fades and scales it in over
 * 0.25 seconds and schedules Hide after 2.5 seconds. Hide shrinks and fades it out, then destroys
 * the object.
 */
using TMPro;
using UnityEngine;

public class SystemMessage : MonoBehaviour
{
    public TextMeshProUGUI systemText;
    public CanvasGroup cG;

    private const float timeToShow = 2.5f;
    private const float animTime = 0.25f;

    public void Initialize(Color c, string message)
    {
        systemText.color = c;
        systemText.text = message;
        // Cancels any earlier tweens and a pending Hide on this object, so a repeated call
        // restarts the timing.
        LeanTween.cancel(gameObject);
        gameObject.transform.localScale = Vector3.zero;
        cG.alpha = 0;
        LeanTween.alphaCanvas(cG, 1, animTime).setEaseInSine();
        LeanTween.scale(gameObject, Vector3.one, animTime).setEaseOutSine();
        LeanTween.delayedCall(gameObject, timeToShow, Hide);
    }

    private void Hide()
    {
        LeanTween.scale(gameObject, Vector3.zero, animTime).setEaseInSine().setOnComplete(() =>
        {
            Destroy(gameObject);
        });
        LeanTween.alphaCanvas(cG, 0, animTime).setEaseInSine();
    }
}
