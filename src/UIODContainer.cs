/*
 * Fits its RectTransform's horizontal anchors to the safe area in landscape. It does this on Start
 * and whenever UIOD reports an orientation change, and it listens for that event only while
 * enabled.
 */
using UnityEngine;

public class UIODContainer : MonoBehaviour
{
    void Start()
    {
        ApplySafeArea();
    }

    void ApplySafeArea()
    {
        // The offset is half the safe area's left edge as a fraction of screen width. For example,
        // x = 88 on a 2436-wide screen gives about 0.036, which halves to about 0.018.
        var offset = 1f / Screen.width * Screen.safeArea.x;
        offset *= .5f;

        var rect = GetComponent<RectTransform>();
        // Landscape moves the left anchor in, LandscapeRight moves the right anchor in by the same
        // offset, and every other orientation fills the parent.
        if (Screen.orientation == ScreenOrientation.Landscape)
        {
            var min = new Vector2(offset, 0);
            var max = new Vector2(1, 1f);

            rect.anchorMin = min;
            rect.anchorMax = max;
        }
        else if (Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            var min = new Vector2(0, 0);
            var max = new Vector2(1f - offset, 1);

            rect.anchorMin = min;
            rect.anchorMax = max;
        }
        else
        {
            var min = new Vector2(0, 0);
            var max = new Vector2(1f, 1);

            rect.anchorMin = min;
            rect.anchorMax = max;
        }
    }

    private void OnChangedOrientation(ScreenOrientation orientation)
    {
        ApplySafeArea();
    }

    private void OnEnable()
    {
        UIOD.OrientationChanged += OnChangedOrientation;
    }

    private void OnDisable()
    {
        UIOD.OrientationChanged -= OnChangedOrientation;
    }
}
