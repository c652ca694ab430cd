/*
 * Builds a preview battlefield for visual effects. Regenerate swaps in the selected tile prefab,
 * rebuilds both teams' creature metadata and destroys the previous controllers. It then calls Add,
 * which spawns new controllers in rows centred on each team's spawn point. Add records every
 * controller it spawns in a private list and returns the ones it made, and GetTargetsForAction
 * draws from these. NextTile and PreviousTile only move the index that the next Regenerate
 * instantiates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class represents a vfx playing field
/// </summary>
public class ZeeVfxPlayingField : MonoBehaviour
{
    /// <summary>
    /// Spawned creature controllers are parented under this object's own transform.
    /// </summary>
    public Transform CombatCreatureParent
    {
        get
        {
            return transform;
        }
    }

    public Light light;
    public Camera cam;
    public GameCamera cameraGame;
    public CombatCreatureController CombatCreaturePrefab;

    /// <summary>
    /// Every controller spawned by Add, from both teams; GetTargetsForAction reads it for
    /// "same"-team actions. It is created lazily in Add.
    /// </summary>
    private List<CombatCreatureController> combatCreatures;

    public WorldTile currentTile;
    public WorldTileManager mngr;

    public List<WorldTile> tiles;
    public List<CreatureMetadata> FriendlyCreatures;
    public List<CreatureMetadata> TargetCreatures;
    public List<CombatCreatureController> fcombatCreatures;
    public List<CombatCreatureController> ecombatCreatures;

    public float friendlyGap = 4f;

    /// <summary>
    /// Index into tiles; it starts at 0 and wraps both ways, so it stays in range while tiles is
    /// non-empty.
    /// </summary>
    private int currentTileIndex;

    public LocalizationManager locale;

    void Awake()
    {
        // Publishes the inspector-assigned manager through the static Instance in Awake, before
        // any Start method runs.
        LocalizationManager.Instance = locale;
    }

    public void NextTile()
    {
        currentTileIndex++;
        if (currentTileIndex >= tiles.Count)
        {
            currentTileIndex = 0;
        }
    }

    public void PreviousTile()
    {
        currentTileIndex--;
        if (currentTileIndex < 0)
        {
            currentTileIndex = tiles.Count - 1;
        }
    }

    public WorldTile GetCuurentPrefab()
    {
        return tiles[currentTileIndex];
    }

    public void Regenerate(int teamSizeA, int teamSizeB, string preferedCreature, bool addBoss)
    {
        var currentPos = currentTile.transform.position;
        // The new tile is instantiated before the old one is destroyed, because currentPos is read
        // from the old tile.
        var tile = Instantiate(tiles[currentTileIndex]);
        tile.transform.position = currentPos;
        Destroy(currentTile.gameObject);
        currentTile = tile;
        mngr.SetLight(tile, 0, cam, light);
        mngr.SetCameraPositionInstant(tile, cameraGame, addBoss);
        if (FriendlyCreatures != null)
        {
            FriendlyCreatures.Clear();
        }
        else
        {
            FriendlyCreatures = new List<CreatureMetadata>();
        }
        if (TargetCreatures != null)
        {
            TargetCreatures.Clear();
        }
        else
        {
            TargetCreatures = new List<CreatureMetadata>();
        }
        // Removes the controllers from the previous Regenerate; both lists must be non-null here.
        for (int i = 0; i < fcombatCreatures.Count; i++)
        {
            Destroy(fcombatCreatures[i].gameObject);
        }
        for (int i = 0; i < ecombatCreatures.Count; i++)
        {
            Destroy(ecombatCreatures[i].gameObject);
        }
        //add creatures to team a
        for (int i = 0; i < teamSizeA; i++)
        {
            var settings = new CreatureMetadata.CreatureBuildSettings()
            {
                uniqueId = Guid.NewGuid().ToString(),
            };
            // Only the second friendly slot (i == 1) gets the preferred creature, at evolution 1,
            // so a team of one never contains it. Other slots get evolution 1 to 3, because the
            // integer Random.Range excludes its upper bound.
            if (i == 1)
            {
                settings.prefferedCreatureId = preferedCreature;
                settings.prefferedEvolution = 1;
            }
            else
            {
                settings.prefferedEvolution = UnityEngine.Random.Range(1, 4);
            }
            var newCreature = new CreatureMetadata(settings);
            FriendlyCreatures.Add(newCreature);
        }
        //add creatures to team b
        for (int i = 0; i < teamSizeB; i++)
        {
            // With addBoss, slot 0 of team B is the boss; the remaining slots set removeBosses, so
            // at most one boss is built.
            if (addBoss && i == 0)
            {
                var bosssettings = new CreatureMetadata.CreatureBuildSettings()
                {
                    uniqueId = Guid.NewGuid().ToString(),
                    prefferedCreatureId = "grass_worm_boss",
                    onlyDistributables = false
                };
                var newBoss = new CreatureMetadata(bosssettings);
                TargetCreatures.Add(newBoss);
                continue;
            }
            var settingsB = new CreatureMetadata.CreatureBuildSettings()
            {
                uniqueId = Guid.NewGuid().ToString(),
                prefferedEvolution = UnityEngine.Random.Range(1, 4),
                includeDungeonMobs = true,
                removeBosses = true
            };
            var newCreatureB = new CreatureMetadata(settingsB);
            TargetCreatures.Add(newCreatureB);
        }

        // Add may remove the boss from TargetCreatures, so after this call that list holds only
        // the non-boss enemies.
        fcombatCreatures = Add(FriendlyCreatures, currentTile, TeamType.TeamA, mngr.positionCurve);
        ecombatCreatures = Add(TargetCreatures, currentTile, TeamType.TeamB, mngr.positionCurve);
    }

    //add creatures to the field
    public List<CombatCreatureController> Add(List<CreatureMetadata> creatures, WorldTile tile,
        TeamType team, AnimationCurve positionCurve)
    {
        var added = new List<CombatCreatureController>();
        if (combatCreatures == null)
        {
            combatCreatures = new List<CombatCreatureController>();
        }
        //check if it has a boss
        for (int i = 0; i < creatures.Count; i++)
        {
            // Only team B spawns a boss, at its own spawn point and turned 180 degrees. The first
            // boss found is placed and removed from the caller's list, and the loop stops, so any
            // later boss joins the row.
            if (creatures[i].Body.isBoss && team == TeamType.TeamB)
            {
                var bossCtrl = Instantiate(CombatCreaturePrefab, CombatCreatureParent);
                bossCtrl.transform.localEulerAngles = new Vector3(0, 180, 0);
                bossCtrl.transform.position = tile.positions.TeamBBossSpawn.position;
                bossCtrl.CustomInit(creatures[i], team, cameraGame.camera);
                combatCreatures.Add(bossCtrl);
                added.Add(bossCtrl);
                creatures.Remove(creatures[i]);
                break;
            }
        }
        // When the only creature was the boss, nothing is left to line up.
        if (creatures.Count <= 0)
        {
            return added;
        }
        bool isFriendly = team == TeamType.TeamA;
        Vector3 tilePosition = team == TeamType.TeamA ?
            tile.positions.TeamASpawn.position :
            tile.positions.TeamBSpawn.position;
        var friendlyRot = isFriendly ? Vector3.zero : new Vector3(0, 180, 0);
        var isOdd = creatures.Count % 2 != 0;
        // Formation maths: with 3 creatures the count is odd, so spawnCounter = 2 and gap =
        // friendlyGap = 4, giving x offsets of -4, 0 and 4.
        var spawnCounter = creatures.Count - 1 + (isOdd ? 0 : 1);
        // With 4 creatures the count is even, so spawnCounter = 4 and gap = 5, giving x offsets of
        // -7.5, -2.5, 2.5 and 7.5. Either way the row is centred on the spawn point, as in combat.
        var gap = isOdd ? friendlyGap : friendlyGap + 1;
        var firstPos = tilePosition
            - new Vector3(spawnCounter * gap / 2, 0, 0)
            + new Vector3(isOdd ? 0 : gap / 2, 0, 0);
        for (int i = 0; i < creatures.Count; i++)
        {
            var ctrl = Instantiate(CombatCreaturePrefab, CombatCreatureParent);
            ctrl.transform.localEulerAngles = friendlyRot;
            var pos = firstPos + new Vector3(gap * i, 0, 0);
            float timeval = 0f;
            // A lone creature uses the curve's midpoint time, but its spawnCounter is 0, so its z
            // offset is still 0.
            if (creatures.Count == 1)
            {
                timeval = 0.5f;
            }
            else
            {
                // relation runs from 0 to 1 across the row; with 3 creatures it is 0, 0.5 and 1.
                // Without a curve, timeval stays 0 and the row is flat.
                var relation = (1f / (creatures.Count - 1)) * i;
                if (positionCurve != null)
                {
                    timeval = positionCurve.Evaluate(relation);
                }
            }
            // The z offset can reach spawnCounter * 1.5; with 3 creatures and a curve returning 1
            // at the end, the last creature moves 3 units along z.
            pos.z += Mathf.Lerp(0, spawnCounter * 1.5f, timeval);
            ctrl.transform.position = pos;
            ctrl.CustomInit(creatures[i], team, cameraGame.camera);
            combatCreatures.Add(ctrl);
            added.Add(ctrl);
        }
        return added;
    }


    public List<CombatCreatureController> GetTargetsForAction(string invoker, CombatAction action)
    {
        var baseTargets = new List<CombatCreatureController>();
        // "same" targets draw on all spawned creatures of both teams; any other value uses only
        // the enemy controllers from the last Regenerate.
        baseTargets.AddRange(action.serverData.targetTeam == "same" ? combatCreatures : ecombatCreatures);
        // Destroyed Unity objects compare equal to null, so this drops controllers destroyed since
        // they were listed.
        baseTargets.RemoveAll(i => i == null);
        switch (action.serverData.targetType)
        {
            case "self":
                baseTargets = baseTargets.Where(i => i.GameData.Id == invoker).ToList();
                break;
            // "target" picks one creature at random from the candidates; any other target type
            // returns all of them.
            case "target":
                var singles = new List<CombatCreatureController>();
                singles.Add(baseTargets[UnityEngine.Random.Range(0, baseTargets.Count)]);
                baseTargets = singles;
                break;
        }
        return baseTargets;
    }
}
