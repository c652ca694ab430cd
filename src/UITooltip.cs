/*
 * Base tooltip: Open places the content rect at a screen point on the common UI canvas, shows the
 * shared close button on request and draws the tooltip on top. OnClose only clears the open flag.
 */
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    protected RectTransform content;

    private bool _isOpen;

    public bool IsOpen => _isOpen;

    private void Awake()
    {
        // Basic info tooltips position their first child; other tooltips position their own rect.
        if (this is UIBasicInfoTooltip)
        {
            content = transform.GetChild(0).GetComponent<RectTransform>();
        }
        else
        {
            content = GetComponent<RectTransform>();
        }
    }

    public virtual void Open()
    {
        Open(GlobalInputManager.GetScreenPosition());
    }

    public virtual void Open(Vector3 customPosition, bool hasCloseButton = true, bool centerPivot = false)
    {
        _isOpen = true;
        
        RectTransform rect = UICommon.Instance.transform.GetChild(0).GetComponent<RectTransform>();
        
        gameObject.SetActive(true);
        content.anchorMin = Vector2.zero;
        content.anchorMax = Vector2.zero;
        
        // Divides by the canvas root's x scale to turn screen units into canvas units.
        Vector3 pos = customPosition/rect.localScale.x;

        if (centerPivot)
        {
            content.pivot = new Vector2(0.5f, 0.5f);
        }
        else
        {
            // The pivot follows the point's share of the canvas size. For example, point (1440,
            // 270) on a 1920 by 1080 rect gives pivot (0.75, 0.25), so the tooltip extends mostly
            // left and up, toward the canvas center.
            content.pivot = pos/rect.rect.size;
        }
        content.anchoredPosition = pos;

        if (hasCloseButton)
        {
            UICommon.Instance.TooltipCloseButton.gameObject.SetActive(true);
        }

        transform.SetAsLastSibling();
    }

    public virtual void OnClose()
    {
        _isOpen = false;
    }

    public virtual void Close()
    {
        UICommon.Instance.CloseLastTooltip();
    }
}
