using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one item: its icon and amount. An amount of 0 shows only the icon (a possible reward
/// rather than a count).
/// </summary>
public class UIReward : MonoBehaviour
{
    public Image rewardImg;
    public Image background;
    public TMP_Text amount;

    /// <summary>
    /// Highlight for the selected item in item grids.
    /// </summary>
    public GameObject Selection;

    public void Initialize(Item item, bool isSelected = false)
    {
        ItemData data = item.Data;

        if (data != null)
        {
            rewardImg.sprite = data.GetIcon(item.id);
            background.color = data.backgroundColor;
        }

        amount.SetText(item.amount > 0 ? item.amount.ToString() : string.Empty);

        if (Selection != null)
        {
            Selection.SetActive(isSelected);
        }
    }
}
