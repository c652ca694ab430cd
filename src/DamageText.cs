using TMPro;
using UnityEngine;

/// <summary>
/// Floating combat number or message over a creature; it rises, fades and destroys itself.
/// </summary>
public class DamageText : MonoBehaviour
{
    public TMP_Text text;
    public CanvasGroup canvasGroup;

    public float riseDistance = 60f;
    public float lifetime = 1.2f;

    /// <summary>
    /// Negative damage is shown as is ("-25"), healing with a plus ("+25"). Colour group "type"
    /// takes the colour of the creature type colorId, any other group the in-game message colour
    /// colorId (defaultDamage, defaultHeal, kill, exp).
    /// </summary>
    public void Show(int damage, string colorId, string colorGroup)
    {
        text.text = damage > 0 ? "+" + damage : damage.ToString();
        text.color = GetColor(colorId, colorGroup);
        Animate();
    }

    /// <summary>
    /// A size of 0 keeps the prefab's font size.
    /// </summary>
    public void ShowText(string msg, string colorId, float size = 0f)
    {
        text.text = msg;
        text.color = GetColor(colorId, "");
        if (size > 0f)
        {
            text.fontSize = size;
        }

        Animate();
    }

    private static Color GetColor(string colorId, string colorGroup)
    {
        if (colorGroup == "type")
        {
            return Database.Colors.creatureTypeColors.GetColor(colorId);
        }

        return Database.Colors.ingameDamageMessages.GetColor(colorId);
    }

    private void Animate()
    {
        gameObject.SetActive(true);
        LeanTween.moveLocalY(gameObject, transform.localPosition.y + riseDistance, lifetime).setEaseOutSine();

        canvasGroup.alpha = 1f;
        LeanTween.alphaCanvas(canvasGroup, 0f, lifetime * 0.5f).setDelay(lifetime * 0.5f);

        LeanTween.delayedCall(gameObject, lifetime, () => Destroy(gameObject));
    }
}
