/*
 * Builds TextMeshPro rich-text strings and reads data back out of them. The link helpers write
 * link IDs of the form user_info:'id' or application_open:'url'. The regex helpers extract the
 * part between the quotes again, which is how TMP_LinkOpener recovers what was clicked. The
 * remaining helpers wrap text in colour and bold tags, shorten names, format damage lines and
 * group digits.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Text;

public static class GameTextUtility
{
    private static string CREATURE_PATTERN = "(user_info:')([^\"]+)(')";
    /// <summary>
    /// Lookbehind and lookahead keep only the text between user_info:' and the next quote, so
    /// user_info:'42' yields 42.
    /// </summary>
    private static string CREATURE_MATCH_PATTERN = "(?<=user_info:').*?(?=')";
    private static string APPLICATION_URL_MATCH_PATTERN = "(?<=application_open:').*?(?=')";
    
    /// <summary>
    /// Tags open as link, then optional underline and bold, then colour, and they close in reverse
    /// order so the nesting stays valid. customColor is hex without a leading #, defaulting to
    /// 0645ad. customTitle is a localization key, not literal text.
    /// </summary>
    public static string GetApplicationOpenLink(string url, string customTitle = "", string customColor = "", bool useUnderline = true)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append($"<link=\"application_open:'{url}'\">");
        
        if (useUnderline)
        {
            stringBuilder.Append("<u><b>");
        }
        
        stringBuilder.Append($"<color=#{(!String.IsNullOrEmpty(customColor) ? customColor : "0645ad")}>");

        if (String.IsNullOrEmpty(customTitle))
        {
            stringBuilder.Append(url);
        }
        else
        {
            stringBuilder.Append(GameManager.Localization.GetLocalizedValue(customTitle));
        }
        
        stringBuilder.Append("</color>");
        
        if (useUnderline)
        {
            stringBuilder.Append("</b></u>");
        }

        stringBuilder.Append("</link>");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Names over 13 characters keep their first 10 and gain three dots, giving 13 in total, so a
    /// 14-character name loses its last 4. Null, empty and shorter names are returned unchanged.
    /// </summary>
    public static string GetCompactName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            if (name.Length > 13)
            {
                return name[..(13-3)] + "...";
            }
        }
        
        return name;
    }

    /// <summary>
    /// An empty id gives an empty string and no link. The shown name is the optional username, else
    /// the session's full username, else the localized unknown; the first two are shortened by
    /// GetCompactName.
    /// </summary>
    public static string GetUserLink(string userId, string optionalUsername = "")
    {
        if (string.IsNullOrEmpty(userId))
        {
            return "";
        }
        
        var userMetadata = SessionData.GetUserMetadataInformationById(userId);

        var playerName = new StringBuilder();

        playerName.Append($"<link=\"user_info:'{userId}'\">");

        if (!string.IsNullOrEmpty(optionalUsername))
        {
            playerName.Append(GetCompactName(optionalUsername));
        }
        else if (userMetadata != null)
        {
            playerName.Append(GetCompactName(userMetadata.FullUsername));
        }
        else
        {
            playerName.Append(GameManager.Localization.GetLocalizedValue("unknown"));
        }

        playerName.Append("</link>");

        return playerName.ToString();
    }

    public static string GetStringInColor(string text, Color color)
    {
        // ToHtmlStringRGBA yields eight hex digits without a #, which the string overload
        // prefixes.
        var htmlStringColor = ColorUtility.ToHtmlStringRGBA(color);
        return GetStringInColor(text, htmlStringColor);
    }

    public static string GetStringInColor(this string text, string color)
    {
        return "<color=#" + color + ">" + text + "</color>";
    }

    public static string GetStringInBold(string text)
    {
        return "<b>" + text + "</b>";
    }

    /// <summary>
    /// The colour and the localized type name appear only with withTypeText. For example, value 12,
    /// critical, without type text gives 12 critical damage wrapped in bold tags.
    /// </summary>
    public static string GetDamageType(string typeId, TurnData logItem, bool withTypeText = false)
    {
        var typeColor = ColorUtility.ToHtmlStringRGBA(Database.Characters.GetCharacterType(typeId).Color);
        var sb = new StringBuilder();
        sb.Append("<b>");
        if (withTypeText)
        {
            sb.Append("<color=#" + typeColor + ">");
        }

        sb.Append(logItem.value.ToString());

        if (logItem.critical)
        {
            sb.Append(" critical");
        }

        if (withTypeText)
        {
            sb.Append(" " + GameManager.Localization.GetLocalizedValue(typeId.ToString()));
        }

        sb.Append(" damage");

        if (withTypeText)
        {
            sb.Append("</color>");
        }

        sb.Append("</b>");
        return sb.ToString();
    }
    
    public static string GetCreatureId(String text)
    {
        return RegexMatch(text, CREATURE_MATCH_PATTERN);
    }

    public static string GetApplicationUrl(string text)
    {
        return RegexMatch(text, APPLICATION_URL_MATCH_PATTERN);
    }

    public static string GetCreatureLobbyId(String text)
    {
        return RegexMatch(text, CREATURE_MATCH_PATTERN);
    }

    public static string RegexReplace(string text, string replaceWith, string pattern)
    {
        return Regex.Replace(text, pattern, replaceWith);
    }
    
    /// <summary>
    /// Returns the matched text, or an empty string when nothing matches.
    /// </summary>
    public static string RegexMatch(string text, string pattern)
    {
        return Regex.Match(text, pattern).ToString();
    }
    
    /// <summary>
    /// Walks the digits from the right, with j counting digits since the last space. When j reaches
    /// 3, a space goes before the next digit, so 1234567 becomes 1 234 567. A minus sign never gets
    /// a space, so -123 stays -123.
    /// </summary>
    public static string ToNumberWithWhiteSpaces(long number)
    {
        StringBuilder sB = new StringBuilder();
        var str = number.ToString();
        int j = -1;
        
        for (int i = str.Length - 1; i >= 0; i--)
        {
            j++;
            if (j >= 3 && str[i] != '-')
            {
                sB.Insert(0, " ");
                j = 0;
                sB.Insert(0, str[i]);
            }
            else
            {
                sB.Insert(0, str[i]);
            }
        }

        return sB.ToString();
    }
}
