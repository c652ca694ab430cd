/*
 * Serializable shapes for a bracket list and for configuration values. Unity serialization maps
 * public fields by name, so each field name, including the upper-case ones, must match its key in
 * the source data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FileContracts
{
    [Serializable]
    public class BracketsContract
    {
        public List<DungeonBracket> brackets;
    }

    [Serializable]
    public class ConfigContract
    {
        public int MAX_ENERGY;
        public int ENERGY_PER_DUNGEON;
        public int UPGRADE_PRICE_CURRENCY_ID;
        public int DUNGEON_REWARDS_CURRENCY_ID;
        public int PVP_STAKING_CURRENCY;
        public List<DisablingItem> disable_panels;
    }

    [Serializable]
    public class DisablingItem
    {
        public string id;

        public bool state;
    }
}
