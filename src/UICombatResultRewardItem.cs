using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward line in the combat result: the item's icon and the amount won, popping in as it is
/// added.
/// </summary>
public class UICombatResultRewardItem : MonoBehaviour
{
    public Image icon;
    public Image background;
    public TMP_Text amount;

    public void Initialize(Item item)
    {
        ItemData data = item.Data;

        if (data != null)
        {
            icon.sprite = data.GetIcon(item.id);
            background.color = data.backgroundColor;
        }

        amount.SetText("+" + item.amount);

        transform.localScale = Vector3.zero;
        LeanTween.scale(gameObject, Vector3.one, 0.25f).setEaseOutBack();
    }
}
