/*
 * TMP_Text helpers: Translate sets localized text with format arguments, and SetText shows a
 * float's default string.
 */
using TMPro;

public static class TMProExtensions
{
    public static void Translate(this TMP_Text tmp, string value, params object[] args)
    {
        tmp.text = GameManager.Localization.GetLocalizedValue(value, args);
    }

    public static void SetText(this TMP_Text tmp, float value)
    {
        tmp.text = value.ToString();
    }
}
