/*
 * Shows one creature attribute slot with its localized name and type, a percent bonus, rarity
 * colors and an icon that loads asynchronously. Selection is a local flag: OnSelect flips it and
 * asks the parent ViewCharacterInfo to refresh, while SilentSelect and CustomToggle set it without
 * that refresh. SetColor maps the flag and the rarity to alpha and colors. SetIcon caches by name
 * in lastLoadedSprite, and Refresh clears that cache only on the first opening.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIAttributePart : MonoBehaviour
{
    private bool isSelected = true;
    public bool IsSelected => isSelected;

    private string _nameKey;

    private CreatureMetadata.Attribute _attribute;
    
    public CanvasGroup attributeCg;
    public Image attributeBg;
    public TMP_Text statValue;
    public TMP_Text statName;
    public Image statImg;
    public Image statImgLoading;

    private string lastLoadedSprite;

    public void Initialize(CreatureMetadata.Attribute attribute, string nameKey, bool hasOpenedBefore)
    {
        _attribute = attribute;
        _nameKey = nameKey;
        
        Refresh(hasOpenedBefore);
    }

    public void Refresh(bool hasOpenedBefore)
    {
        // Example: a localized "Attribute speed" becomes "speed", then "Speed", then "Speed ("
        // plus the localized att_type_ text for the stat, then ")".
        string attributeName = GameManager.Localization.GetLocalizedValue(_nameKey).Replace("Attribute ", "");
        string displayName = char.ToUpper(attributeName[0]) + attributeName.Substring(1);
        displayName += " (" + GameManager.Localization.GetLocalizedValue($"att_type_{_attribute.stat}") + ")";
        
        Color32 rarityColor = Database.Colors.rarities.GetColor(_attribute.rarity);
        
        if (string.IsNullOrEmpty(_attribute.stat) == false)
        {
            statName.SetText(displayName);
            // Amount is a fraction shown as percent rounded up; e.g. 0.125 shows "+13%". The epsilon keeps float
            // error (0.15f * 100 = 15.000001) from showing "+16%".
            statValue.text = "+" + Mathf.CeilToInt(_attribute.Amount * 100 - 0.001f).ToString() + "%";
            statName.color = rarityColor;

            if (hasOpenedBefore == false) //could be refreshed by live data, so we only update once!
            {
                statImg.gameObject.SetActive(false);
                statImg.sprite = null;
                lastLoadedSprite = string.Empty;
            }

            statValue.gameObject.SetActive(true);
        }
        else
        {
            // An empty stat shows "none" in half-transparent black and hides the value and the
            // icon.
            statName.Translate("none");
            
            Color c = new Color(0f, 0f, 0f, 0.5f);
            attributeBg.color = c;
            statName.color = c;
            statValue.gameObject.SetActive(false);
            
            statImg.gameObject.SetActive(false);
            statImg.sprite = null;
        }

        SetColor();
    }

    public void CustomToggle(bool state)
    {
        isSelected = state;
    }

    public void OnSelect()
    {
        // The flag flips before the empty-attribute check, so an empty slot still changes state
        // but keeps its colors and does not refresh the parent.
        isSelected = !isSelected;

        if (_attribute == null || string.IsNullOrEmpty(_attribute.stat))
        {
            return;
        }
        
        SetColor();

        GetComponentInParent<ViewCharacterInfo>().Refresh();
    }

    /// <summary>
    /// Forces selection on and recolors without notifying the parent view.
    /// </summary>
    public void SilentSelect()
    {
        isSelected = true;
        SetColor();
    }

    private void SetColor()
    {
        // An unselected slot fades to half alpha and grey; a selected slot takes its rarity color.
        attributeCg.alpha = isSelected ? 1f : 0.5f;
        
        statImg.color = isSelected ? new Color(1f, 1f, 1f) : new Color(0.8301887f, 0.8301887f, 0.8301887f, 0.5f);

        if (_attribute != null)
        {
            Color32 color = Database.Colors.rarities.GetColor(_attribute.rarity);
            attributeBg.color = isSelected ? color : new Color(0.5660378f, 0.5660378f, 0.5660378f, 1f);
        }
        else
        {
            attributeBg.color = new Color(1f, 1f, 1f);
        }
    }
    
     public async void SetIcon(string name)
    {
        // Reuses the loaded sprite when the same name is asked for and a sprite is still set.
        if (lastLoadedSprite == name && statImg.sprite != null)
        {
            statImg.gameObject.SetActive(true);
            return;
        }

        statImg.gameObject.SetActive(false);
        
        statImgLoading.gameObject.SetActive(true);
        
        var result = await ZeeverseAttributeLoader.GetTexture(name);

        // Unity's overloaded null check catches an object destroyed during the await.
        if (this == null || gameObject == null)
        {
            return;
        }

        statImgLoading.gameObject.SetActive(false);

        if (result != null)
        {
            statImg.gameObject.SetActive(true);
            // Takes the texture as 256 by 256 from its origin, with the pivot at the bottom-left.
            statImg.sprite = Sprite.Create(result, new Rect(0f, 0, 256, 256), Vector2.zero);
            lastLoadedSprite = name;
        }
        else
        {
            // Clearing the name lets the next call retry the load; meanwhile the icon stays
            // hidden.
            lastLoadedSprite = string.Empty;
            return;
        }
    }
}
