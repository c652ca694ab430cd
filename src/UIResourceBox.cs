using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIResourceBox : MonoBehaviour
{
    public ItemType Current;

    public Image fillbarBg;
    
    // Texts
    public TMP_Text ValueAmount;
    public Image icon;

    // Option to enable using the legacy shared config with global events.
    // Avoid using this for tutorial completed.
    public bool listenForGlobalEvents;
    
    // Allows using placeholder icons for actual gameplay.
    public bool skipDynamicTargetInit;
    
    private void OnEnable()
    {
        // The icon and bar are reloaded every time the box is enabled, so changing Current takes
        // effect on the next enable.
        ItemData itemData = Database.Items.GetItemByType(Current);
        
        this.icon.sprite = itemData.Icon;
        this.fillbarBg.sprite = itemData.BackgroundBar;

        // The target component is added only once; a present one is kept even if Current has
        // changed since.
        if (!skipDynamicTargetInit && this.icon.GetComponent<ObjectTargetItem>() == null)
        {
            var target = this.icon.gameObject.AddComponent<ObjectTargetItem>();
            target.DynamicRegister = false;
            target.Id = Current.ToString();
            target.targetCamera = JobTargetCamera.UI;
        }
        
        if (listenForGlobalEvents)
        {
            // Subscribed here and removed in OnDisable, so disabled boxes get no updates; both use
            // the same flag, which must not change while enabled.
            SaveData.ResourceChanged += ResourceChanged;
        }
    }

    /// <summary>
    /// Allows modifying the main instance of this prefab to work with custom data.
    /// </summary>
    public void CustomTargetInit(ItemData iData)
    {
        // Current is set but icons are not reloaded until the next OnEnable.
        this.Current = iData.itemType;
        
        if (this.icon.GetComponent<ObjectTargetItem>() == null)
        {
            var target = this.icon.gameObject.AddComponent<ObjectTargetItem>();
            target.DynamicRegister = false;
            target.Id = Current.ToString();
            target.targetCamera = JobTargetCamera.UI;
        }
    }
    
    private void ResourceChanged(ItemType type, int amount)
    {
        if (Current == type)
        {
            // Other item types are ignored; the amount is read again from the item data, not taken
            // from the event.
            Refresh();
        }
    }

    private void OnDisable()
    {
        if (listenForGlobalEvents)
        {
            SaveData.ResourceChanged -= ResourceChanged;
        }
    }
    
    public void Refresh()
    {
        // Props
        ItemData itemData = Database.Items.GetItemByType(Current);
        ValueAmount.text = itemData.GetAmountText();
    }
}
