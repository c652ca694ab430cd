/*
 * Fills a panel with one UIEmojiItem per emoji from the sprite database whenever the component is
 * enabled, and destroys those items when it is disabled. Toggle opens the panel with a scale-up
 * tween from zero, or closes it with a shrink tween and deactivates it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
// Purpose:  Manages all the UIEmoji buttons and faces
/// </summary>

public class EmojiController : MonoBehaviour
{
    public GameObject togglingParent;
    public UIEmojiItem template;
    public Transform itemParent;

    private List<UIEmojiItem> items;

    public void Toggle() {
        if (!togglingParent.activeSelf) {
            togglingParent.gameObject.SetActive(true);

            // Cancelling a running close tween matters here, because its completion callback would
            // otherwise deactivate the panel just after it opens.
            if (LeanTween.isTweening(togglingParent)) {
                LeanTween.cancel(togglingParent);
            }

            togglingParent.transform.localScale = Vector3.zero;
            LeanTween.scale(togglingParent, Vector3.one, 0.45f).setEaseOutBack().setOnComplete(() => {});
        }
        else {
            if (LeanTween.isTweening(togglingParent)) {
                LeanTween.cancel(togglingParent);
            }

            // The panel is deactivated only after the shrink finishes, so the closing animation
            // stays visible.
            LeanTween.scale(togglingParent, Vector3.zero, 0.25f).setEaseInBack().setOnComplete(() => {
                togglingParent.gameObject.SetActive(false);
            });
        }
    }

    private void OnEnable() {
        // Clearing first keeps re-enabling from adding a second set of items on top of the old
        // ones.
        Reset();

        if (items == null) {
            items = new List<UIEmojiItem>();
        }
        
        var emojis = Database.Sprites.Emojis.Items;

        for (int i = 0; i < emojis.Count; i++) {
            // Each item is cloned from the template and activated, then passed its emoji id, its
            // sprite and this controller.
            UIEmojiItem item = Instantiate(template);

            items.Add(item);

            item.gameObject.SetActive(true);
            item.transform.SetParent(itemParent.transform);
            // The scale is reset because SetParent keeps world scale by default, which could leave
            // the item scaled to fit its new parent.
            item.transform.localScale = Vector3.one;
            item.Initialize(emojis[i].id, emojis[i].sprite, this);
        }
    }

    private void OnDisable() {
        Reset();
    }

    private void Reset() {
        if (items == null) {
            return;
        }
        
        for (int i = 0; i < items.Count; i++) {
            Destroy(items[i].gameObject);
        }
        
        // The list is emptied here because Destroy only takes effect at the end of the frame, and
        // the list must not keep references to the destroyed items.
        items.Clear();
    }
}
