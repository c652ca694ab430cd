/*
 * Asset of named colour and gradient tables, each a list of id/value pairs searched in order by
 * string id. Integer ids are first turned into their decimal text, so GetColor(3) matches an entry
 * whose id is "3". A missing id falls back to white rather than null, while MultiPallete returns
 * null for an unknown skin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorDatabase", menuName = "Scriptable objects/Database/Colors", order = 0)]
public class ColorDatabase : ScriptableObject
{
    [Serializable]
    public class ColorIdPair
    {
        public string id;
        public Color32 color = Color.white;
    }
    [Serializable]
    public class GradientIdPair
    {
        public string id;
        public ParticleSystem.MinMaxGradient gradient;
    }
    [Serializable]
    public class Pallete
    {
        public List<ColorIdPair> items;

        public Color32 GetColor(int id)
        {
            return GetColor(id.ToString());
        }

        public Color32 GetColor(string id)
        {
            // Find returns the first pair with an equal id, so any later duplicate is never
            // reached.
            ColorIdPair find = items.Find(i => i.id == id);
            // Color.white converts implicitly to Color32 as 255,255,255,255.
            return find == null ? Color.white : find.color;
        }
    }
    [Serializable]

    public class GradientPallete
    {
        public List<GradientIdPair> items;

        public ParticleSystem.MinMaxGradient GetGradient(int id)
        {
            return GetGradient(id.ToString());
        }

        public ParticleSystem.MinMaxGradient GetGradient(string id)
        {
            GradientIdPair find = items.Find(i => i.id == id);
            // A missing id yields a constant white gradient.
            return find == null ? new ParticleSystem.MinMaxGradient(Color.white) : find.gradient;
        }
    }
    [Serializable]
    public class PalleteSkin
    {
        public string skinId;
        public Pallete pallete;
    }
    [Serializable]
    public class MultiPallete
    {
        public List<PalleteSkin> variantions;

        public Pallete GetVariation(string id)
        {
            // The null-conditional turns an unknown skinId into a null result, so callers must
            // check it before calling GetColor.
            return variantions.FirstOrDefault(find => find.skinId == id)?.pallete;
        }
    }
    public Pallete rarities;
    public Pallete raritiesSelected;
    public Pallete systemMessages;
    public Pallete ingameDamageMessages;
    public Pallete creatureTypeColors;
    public MultiPallete ChatItemPalletes;
    public Pallete lobbyTargetColors;
    public Pallete dungeonBannerColors;
    /// <summary>
    /// Static fields are not serialized by Unity, so this value stays in code; each channel is
    /// 238/255.
    /// </summary>
    public static Color seperatorColor = new Color(0.93333334f, 0.93333334f, 0.93333334f);
    public GradientPallete PortalParticles;
    public Pallete PortalPointLights;
    /// <summary>
    /// The tile string is used directly as the banner colour id; an unknown tile gives white.
    /// </summary>
    public Color GetDungeonColorByTile(string tile)
    {
        return dungeonBannerColors.GetColor(tile);
    }
}
