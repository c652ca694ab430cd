/*
 * Asset of sprite and texture tables looked up by string id, plus fixed sprites for attack
 * strength, evolution stages, ranks and leaderboard backgrounds. Each collection handles a null or
 * empty list, skips null entries and returns the first entry whose id matches, or null. Only these
 * linear lookups and the evolution switch contain logic; every other member is a field filled in
 * the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Sprites Database", menuName = "Scriptable objects/Database/Sprites", order = 0)]
public class SpritesDatabase : ScriptableObject
{
    [Serializable]
    public class IdToSprite
    {
        public string id;
        public Sprite sprite;
    }

    [Serializable]
    public class IdToTexture
    {
        public string id;
        public Texture2D texture;
        public Texture2D alternative;
        public Vector2 offset;
    }

    [Serializable]
    public class IdToEffect
    {
        public string id;
        public Sprite sprite;
    }

    [Serializable]
    public class SpritesCollection
    {
        public List<IdToSprite> Items;

        public Sprite GetSpriteById(string id)
        {
            // An unassigned or empty list returns null early instead of throwing.
            if (Items == null || Items.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                // Null entries are skipped, and string == compares by value, so ids must match
                // exactly, including case.
                if (Items[i] != null && Items[i].id == id)
                {
                    return Items[i].sprite;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class TexturesCollection
    {
        public List<IdToTexture> Items;

        /// <summary>
        /// Returns the whole entry so the caller gets the texture, its alternative and the offset
        /// together; isEnabled does not change which entry comes back.
        /// </summary>
        public IdToTexture GetTextureById(string id, bool isEnabled = true)
        {
            if (Items == null || Items.Count == 0)
            {
                return null;
            }


            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] != null && Items[i].id == id)
                {
                    if (!isEnabled)
                    {
                        return Items[i];
                    }
                    return Items[i];
                }
            }
            return null;
        }
    }


    [Serializable]
    public class EffectsCollection
    {
        public List<IdToEffect> Items;

        public Sprite GetSpriteById(string id)
        {
            if (Items == null || Items.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                // The same null-skipping, first-match scan as SpritesCollection, over effect
                // icons.
                if (Items[i] != null && Items[i].id == id)
                {
                    return Items[i].sprite;
                }
            }
            return null;
        }
    }

    public SpritesCollection stats;
    public EffectsCollection effectIcons;
    public TexturesCollection cursorTextures;
    public Sprite AttackStrong;

    public Sprite AttackWeak;
    public Sprite AttackNormal;

    public Sprite Evolution1;
    public Sprite Evolution2;
    public Sprite Evolution3;

    /// <summary>
    /// Evolution numbers run from 1: values 1 to 3 map to the three sprites, while 0, 4 or any
    /// other value returns null.
    /// </summary>
    public Sprite GetSpriteByEvolution(int evolution)
    {
        switch (evolution)
        {
            case 1:
                return Evolution1;
            case 2:
                return Evolution2;
            case 3:
                return Evolution3;
            default:
                return null;
        }
    }

    public SpritesCollection Emojis;
    public SpritesCollection DungeonLevelBackgrounds;

    public Sprite rank1;
    public Sprite rank2;
    public Sprite rank3;

    public Sprite leaderboardBgNormal;
    public Sprite leaderboardBgSpecial;
}
