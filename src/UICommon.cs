/*
 * Holds shared interface pieces that persist across scene loads: the first instance becomes
 * Instance and any later copy is destroyed. Tooltips are collected once in Start, including
 * inactive ones. The close methods hide tooltips, call OnClose, and hide the shared close button
 * once the last child of TooltipParent is inactive. It also formats the version label.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICommon : UIManager
{
    public static UICommon Instance { get; set; }
    [field: SerializeField] public SystemMessages SystemMessages { get; private set; }
    [field: SerializeField] public UIButton TooltipCloseButton { get; private set; }
    [field: SerializeField] public Popups Popups { get; private set; }
    [field: SerializeField] public Transform TooltipParent { get; private set; }
    [field: SerializeField] public UIFloatingResources FloatingResources { get; private set; }

    // Auto assignment for each tooltip

    public UITooltip[] Tooltips { get; private set; }

    [field: SerializeField] public TMP_Text VersionText { get; private set; }
    [field: SerializeField] public UIDisconnectContainer DisconnectContainer { get; private set; }
    void Awake()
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
    /// A user string of five or more characters is cut to its last five behind "#...", so
    /// "abcdefgh" becomes "#...defgh"; shorter strings are shown whole.
    /// </summary>
    public void RefreshVersionText(string user, int major, int minor, int revision, int package, string extra)
    {
        //trim user length to 5 characters
        if(user.Length >= 5)
        {
            user = $"#..." + user.Substring(user.Length - 5, 5);
        }
        VersionText.SetText($"Zee-verse v{major}.{minor}.{revision}.{package}{extra} {user}");
    }

    /// <summary>
    /// Tooltips stays null until this runs, so the tooltip methods have nothing to iterate before
    /// Start.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Get UITooltips
        Tooltips = GetComponentsInChildren<UITooltip>(true);
    }

    /// <summary>
    /// Returns the first collected tooltip of type T, or null if there is none.
    /// </summary>
    public T GetTooltip<T>() where T : UITooltip => Tooltips.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Only tooltips that are active get OnClose.
    /// </summary>
    public void CloseAllTooltips()
    {
        foreach (UITooltip tooltip in Tooltips)
        {
            if (tooltip.gameObject.activeSelf)
            {
                tooltip.gameObject.SetActive(false);
                tooltip.OnClose();
            }
        }

        // Disable the closebutton
        CloseToolTipCloseButton();
    }

    /// <summary>
    /// Acts only on the last child of TooltipParent, which must exist and carry a UITooltip. If it
    /// is active, it is hidden, moved to sibling index 1 so it is no longer last, and closed.
    /// </summary>
    public void CloseLastTooltip()
    {
        Transform lastChild = TooltipParent.GetChild(TooltipParent.childCount - 1);
        UITooltip tooltip = lastChild.GetComponent<UITooltip>();
        if (tooltip.gameObject.activeSelf)
        {
            tooltip.gameObject.SetActive(false);
            tooltip.transform.SetSiblingIndex(1);
            tooltip.OnClose();
        }

        // Disable the closebutton
        CloseToolTipCloseButton();
    }

    /// <summary>
    /// The button is hidden only when the last child is inactive; otherwise it is left as it is.
    /// </summary>
    public void CloseToolTipCloseButton()
    {
        if (!TooltipParent.GetChild(TooltipParent.childCount - 1).gameObject.activeSelf)
        {
            TooltipCloseButton.gameObject.SetActive(false);
        }
    }
}
