/*
 * Describes one creature for display and combat math. It can be built from a lobby creature, from
 * a battle creature, or from build options that pick a fixed or random character from the
 * database. Level, experience and evolution checks read their thresholds from the dungeon
 * settings. Hitpoints, damage and defense start from the character looked up by visual at the
 * current level, while speed and karma start from the creature's own stats. Each stat getter then
 * adds the summed percentage of matching attributes, optionally limited by a per-slot mask, and
 * floors the result.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class CreatureMetadata
{
    public string id;
    public string name;
    /// <summary>
    /// visual is the character id used for every database lookup below: boss flag, base stats,
    /// ability and localized name.
    /// </summary>
    public string visual;
    public string type;
    public int evolution;
    public int level;
    public Passport passport;
    public Stats stats;
    public Attribute[] attributes;
    public int experience;
    public bool isBot = false;

    /// <summary>
    /// Reads ExpRequirement at index level. At or above maxLevel it returns 0, so
    /// FormattedExperience shows 0 and EnoughExperienceToLevelUp is true for any non-negative
    /// experience.
    /// </summary>
    public int TargetExperience
    {
        get
        {
            if(level >= Database.Dungeons.Settings.maxLevel)
            {
                return 0;
            }

            return Database.Dungeons.Settings.ExpRequirement[level];
        }
    }

    /// <summary>
    /// Uses the same level indexing as TargetExperience but reads LevelUpPrince, and returns 0 at
    /// or above max level.
    /// </summary>
    public int LevelUpPrice
    {
        get
        {
            if (level >= Database.Dungeons.Settings.maxLevel)
            {
                return 0;
            }

            return Database.Dungeons.Settings.LevelUpPrince[level];
        }
    }

    public bool IsBoss => Database.Characters.GetCharacter(visual).isBoss;

    /// <summary>
    /// Caps the shown experience at the target, e.g. 130 experience against a target of 100 shows
    /// as 100.
    /// </summary>
    public int FormattedExperience => Mathf.Min(experience, TargetExperience);

    public string Name
    {
        get
        {
            // The display name comes from the localization key visual + "_name", not from the name
            // field.
            return GameManager.Localization.GetLocalizedValue(visual + "_name");
        }
    }

    public bool HasReachedMaxEvolution => evolution >= 3;

    /// <summary>
    /// Evolution 3 never evolves. Evolution 1 or lower may evolve once level reaches evolveTarget1.
    /// Evolution 2 needs evolveTarget2, so it stays false below that level even when evolveTarget1
    /// is met.
    /// </summary>
    public bool CanEvolve
    {
        get
        {
            if (evolution >= 3)
                return false;

            if (level >= Database.Dungeons.Settings.evolveTarget1 && evolution <= 1)
                return true;

            if (level >= Database.Dungeons.Settings.evolveTarget2 && evolution <= 2)
                return true;

            return false;
        }
    }

    public bool HasNotReachedMaxLevel => level < Database.Dungeons.Settings.maxLevel;

    public bool EnoughExperienceToLevelUp => experience >= TargetExperience;

    public CreatureMetadata() { }

    public CreatureMetadata(LobbyCreature c)
    {
        id = c.id;
        evolution = c.evolution;
        experience = (int)c.experience;
        level = c.level;
        type = c.type;
        stats = new Stats();
        stats.speed = c.stats.speed;
        stats.karma = c.stats.karma;
        visual = c.visual;
        // Always four slots. Source attributes fill them in order, and slots left over stay null,
        // which GetAttributeBonus skips.
        attributes = new Attribute[4];
        for (int a = 0; a < c.attributes.Count; a++)
        {
            attributes[a] = new Attribute(c.attributes[a]);
        }
    }

    /// <summary>
    /// Same copy as the lobby constructor, taken from a battle creature; the passport is not filled
    /// here either.
    /// </summary>
    public CreatureMetadata(Creature c)
    {
        id = c.id;
        evolution = c.evolution;
        experience =(int)c.experience;
        level = c.level;
        type = c.type;
        visual = c.visual;
        stats = new Stats();
        stats.speed = c.stats.speed;
        stats.karma = c.stats.karma;
        attributes = new Attribute[4];
        for (int a = 0; a < c.attributes.Count; a++)
        {
            attributes[a] = new Attribute(c.attributes[a]);
        }
    }

    /// <summary>
    /// A non-positive preferred level or evolution becomes 1, so the -1 defaults in
    /// CreatureBuildSettings resolve to level 1, evolution 1.
    /// </summary>
    public CreatureMetadata(CreatureBuildSettings buildSettings)
    {
        id = buildSettings.uniqueId;
        level = buildSettings.prefferedLevel <= 0 ? 1 : buildSettings.prefferedLevel;
        evolution = buildSettings.prefferedEvolution <= 0 ? 1 : buildSettings.prefferedEvolution;
        isBot = buildSettings.isBot;
        var potionalCharacters = new System.Collections.Generic.List<ZeeData>();
        // A preferred creature id selects only that character and bypasses the type, mob, boss and
        // distributable filters below.
        if (!string.IsNullOrEmpty(buildSettings.prefferedCreatureId))
        {
            potionalCharacters = Database.Characters.characters.Where(find => find.id == buildSettings.prefferedCreatureId).ToList();
        }
        else
        {
            potionalCharacters = Database.Characters.characters.ToList();
            // The type filter compares against the character's server type and ignores case.
            if (!string.IsNullOrEmpty(buildSettings.prefferedType))
                potionalCharacters = potionalCharacters.Where(find => string.Equals(find.serverStats.type, buildSettings.prefferedType, StringComparison.OrdinalIgnoreCase)).ToList();

            if (!buildSettings.includeDungeonMobs)
                potionalCharacters = potionalCharacters.Where(find => !find.isMob).ToList();

            if (buildSettings.removeBosses)
                potionalCharacters = potionalCharacters.Where(find => !find.isBoss).ToList();

            if (buildSettings.onlyDistributables)
                potionalCharacters = potionalCharacters.Where(find => find.serverStats.distributable).ToList();
        }
        // Both branches index into the candidate list, so the settings must leave at least one
        // character or the pick throws.
        ZeeData character = null;
        if (buildSettings.noRandom)
        {
            character = potionalCharacters[0];
        }
        else
        {
            character = potionalCharacters[UnityEngine.Random.Range(0, potionalCharacters.Count)];
        }

            
        // The creature's type comes from the picked character's server stats, not from the
        // preferred type.
        visual = character.id;
        type = character.serverStats.type;
        // The new passport is stamped with the current Unix time in milliseconds and starts with
        // empty parent and child lists.
        this.passport = new Passport()
        {
            createdAt = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            parents = new string[0],
            children = new string[0]
        };
        stats = new Stats();
        // noRandom gives a repeatable result: speed 100 and no attributes. Otherwise speed is a
        // random integer from 100 to 499, since the int Range excludes its maximum, and there are
        // four rarity-0 attributes with random stat names. Karma is 200 either way.
        if (buildSettings.noRandom)
        {
            stats.speed = 100;
        }
        else
        {
            stats.speed = UnityEngine.Random.Range(100, 500);
        }
        stats.karma = 200;
        if (buildSettings.noRandom)
        {
            attributes = new Attribute[0];
        }
        else
        {
            attributes = new Attribute[4];
            for (int a = 0; a < 4; a++)
            {
                attributes[a] = new Attribute();
                attributes[a].stat = Database.Characters.availableStats[UnityEngine.Random.Range(0, Database.Characters.availableStats.Count - 1)];
                attributes[a].rarity = 0;
            }
        }
    }

    /// <summary>
    /// Dispatches to the matching getter and returns 0 for any StatType not listed.
    /// </summary>
    public int GetStat(ViewCharacterInfo.StatType stat, bool[] attributeMask = null)
    {
        switch (stat)
        {
            case ViewCharacterInfo.StatType.Hitpoints:
                return GetHitpoints(attributeMask);
            case ViewCharacterInfo.StatType.Damage:
                return GetDamage(attributeMask);
            case ViewCharacterInfo.StatType.Defense:
                return GetDefense(attributeMask);
            case ViewCharacterInfo.StatType.Karma:
                return GetKarma(attributeMask);
            case ViewCharacterInfo.StatType.Speed:
                return GetSpeed(attributeMask);
        }

        return 0;
    }

    /// <summary>
    /// Unlike the other getters, this one keeps the base as an int and applies the bonus only when
    /// it is positive. E.g. 250 hitpoints with one rarity-1 hitpoints attribute (0.10) gives
    /// floor(250 + 25) = 275.
    /// </summary>
    public int GetHitpoints(bool[] attributeMask = null)
    {
        int basestats = Database.Characters.GetCharacter(visual).GetHitpoints(level);
        float bonus = GetAttributeBonus("hitpoints", attributeMask);

        if(bonus > 0)
        {
            basestats = Mathf.FloorToInt(basestats + (basestats * bonus));
        }

        return basestats;
    }

    public int GetDamage(bool[] attributeMask = null)
    {
        // E.g. base damage 40 with one rarity-0 damage attribute gives floor(40 + 2) = 42.
        float basestats = Database.Characters.GetCharacter(visual).GetDamage(level);
        float bonus = GetAttributeBonus("damage", attributeMask);
        return Mathf.FloorToInt(basestats + (basestats * bonus));
    }

    public int GetDefense(bool[] attributeMask = null)
    {
        float basestats = Database.Characters.GetCharacter(visual).GetDefense(level);
        float bonus = GetAttributeBonus("defense", attributeMask);
        return Mathf.FloorToInt(basestats + (basestats * bonus));
    }

    public int GetSpeed(bool[] attributeMask = null)
    {
        float basestats = stats.speed;
        float bonus = GetAttributeBonus("speed", attributeMask);
        return Mathf.FloorToInt(basestats + (basestats * bonus));
    }

    public int GetKarma(bool[] attributeMask = null)
    {
        // Stored karma is scaled by 10 before the bonus: karma 200 gives a base of 2000, and one
        // rarity-0 karma attribute raises it to 2100.
        float basestats = stats.karma * 10;
        float bonus = GetAttributeBonus("karma", attributeMask);
        return Mathf.FloorToInt(basestats + (basestats * bonus));
    }

    /// <summary>
    /// Sums Amount over attributes whose stat equals the given name, compared exactly and
    /// case-sensitively. A null mask enables four slots. A slot counts only if it is non-null and
    /// its mask entry exists and is true, so a shorter mask drops the trailing slots.
    /// </summary>
    float GetAttributeBonus(string stat, bool[] attributeMask = null)
    {
        //set default attributemask
        if(attributeMask == null)
            attributeMask = new bool[] { true, true, true, true };

        float total = 0;
        for(int a = 0; a < attributes.Length; a++)
        {
            var attribute = attributes[a];
            if (attribute == null) continue;
            if (attributeMask.Length <= a) continue;
            if (!attributeMask[a]) continue;
            if (attribute.stat == stat)
                total += attribute.Amount;
        }
        return total;
    }

    #region Class interfaces
    /// <summary>
    /// These lookups query the database by visual on every access. Ability and AbilityData pick the
    /// ability for the current evolution.
    /// </summary>
    public CharacterType CharacterTypeData => Database.Characters.GetCharacterType(type);
    public string BodyId => visual;
    public ZeeData Body => Database.Characters.GetCharacter(BodyId);
    public string Ability => Database.Characters.GetCharacter(BodyId).GetAbility(evolution).serverData.id;

    public CombatAction AbilityData => Database.Characters.GetCharacter(BodyId).GetAbility(evolution);

    #endregion

    [Serializable]
    public class Passport
    {
        public long createdAt;
        public string[] parents;
        public string[] children;
    }

    [Serializable]
    public class Stats
    {
        public int speed;
        public int karma;
    }

    [Serializable]
    public class Attribute
    {
        public string stat;
        public int rarity;
        public Attribute() { }

        public Attribute(CreatureAttribute att)
        {
            stat = att.stat;
            rarity = att.rarity;
        }

        /// <summary>
        /// Each rarity step adds 5%, starting at rarity 0: rarity 0 gives 0.05 and rarity 3 gives
        /// 0.20.
        /// </summary>
        public float Amount => (rarity + 1) * 0.05f;
    }

    /// <summary>
    /// Options for the build constructor. The defaults allow any type, leave level and evolution to
    /// resolve to 1, exclude dungeon mobs, keep bosses and non-distributable characters, and pick
    /// at random.
    /// </summary>
    public class CreatureBuildSettings
    {
        public string uniqueId;
        public string prefferedType = "";
        public string prefferedCreatureId;
        public int prefferedLevel = -1;
        public int prefferedEvolution = -1;
        public bool includeDungeonMobs = false;
        public bool removeBosses = false;
        public bool noRandom = false;
        public bool isBot = false;
        public bool onlyDistributables = false;
        public CreatureBuildSettings()
        {

        }
    }
}
