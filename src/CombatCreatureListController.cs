/*
 * Keeps the scene objects for the creatures in a fight: it spawns them from creature metadata,
 * lays each team out in a row around a spawn point, finds them by id and marks which ones can be
 * targeted. Combat and action manager events drive it; it subscribes in OnEnable and unsubscribes
 * in OnDisable. Combat init, turn input and the animation phase all clear every selection. Target
 * selection deselects everything and then selects the valid targets. Add runs before Order, which
 * positions the controllers Add returns, and WaitForModels lets a caller hold off until every
 * living model reports ready.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Colyseus.Schema;
using Malee.List;
using System.Collections;

public class CombatCreatureListController : MonoBehaviour
{
    public CombatCreatureController CombatCreaturePrefab;
    public Transform CombatCreatureParent;

    [SerializeField]
    List<CombatCreatureController> combatCreatures;
    public List<CombatCreatureController> CombatCreatures { get => combatCreatures; }

    private void OnEnable()
    {
        CombatManager.ActionInvoked += OnActionInvoked;
        CombatManager.CombatInit += OnInit;
        CombatActionManager.OnTargetSelectionStarted += OnTargetSelectionStarted;
        CombatActionManager.OnTargetDeselected += OnTargetDeselected;

        CombatManager.TurnInputStarted += OnTurnInputStarted;
        CombatManager.AnimationPhaseStarted += OnAnimationPhaseStarted;
    }

    private void OnDisable()
    {
        CombatManager.ActionInvoked -= OnActionInvoked;
        CombatManager.CombatInit -= OnInit;
        CombatActionManager.OnTargetSelectionStarted -= OnTargetSelectionStarted;
        CombatActionManager.OnTargetDeselected -= OnTargetDeselected;

        CombatManager.TurnInputStarted -= OnTurnInputStarted;
        CombatManager.AnimationPhaseStarted -= OnAnimationPhaseStarted;
    }

    void OnInit()
    {
        // A selection left over from an earlier fight is cleared when a new one starts.
        OnTargetDeselected();
    }

    public void OnTurnInputStarted(string turn)
    {
        OnTargetDeselected();
    }

    public void OnAnimationPhaseStarted()
    {
        OnTargetDeselected();
    }

    #region Spawn

    /// <summary>
    /// The first call only creates the list. Later calls destroy each remaining creature object,
    /// skip entries already destroyed, and then empty the list.
    /// </summary>
    public void Reset()
    {
        if (combatCreatures == null)
        {
            combatCreatures = new List<CombatCreatureController>();
            return;
        }

        for (int i = 0; i < combatCreatures.Count; i++)
        {
            if (combatCreatures[i] != null)
                Destroy(combatCreatures[i].gameObject);
        }

        combatCreatures.Clear();
    }

    /// <summary>
    /// Spawns a controller for each entry whose game data still has hit points above zero, or for
    /// every entry when isInit is set, and returns only the new ones. TeamA keeps the parent's
    /// rotation and any other team is turned 180 degrees about y. The index passed to Init is the
    /// position in the input list, so with three entries where the second is dead, the spawned ones
    /// get 0 and 2.
    /// </summary>
    public List<CombatCreatureController> Add(List<CreatureMetadata> creatures, bool isInit = false)
    {
        List<CombatCreatureController> newCreatures = new List<CombatCreatureController>();

        if (combatCreatures == null)
        {
            combatCreatures = new List<CombatCreatureController>();
        }

        for (int i = 0; i < creatures.Count; i++)
        {
            CreatureGameData creature = CombatManager.GetCreatureById(creatures[i].id);
            if (isInit || creature.LocalHitpoints > 0)
            {
                CombatCreatureController obj = Instantiate(CombatCreaturePrefab, CombatCreatureParent);
                Vector3 rotation = creature.Team == TeamType.TeamA ? Vector3.zero : new Vector3(0, 180, 0);
                obj.transform.localEulerAngles = rotation;
                obj.Init(creatures[i], "", i);
                combatCreatures.Add(obj);
                newCreatures.Add(obj);
            }
        }

        return newCreatures;
    }

    /// <summary>
    /// Base x spacing between neighbours in Order; rows with an even count use one unit more.
    /// </summary>
    public float friendlyGap = 4;

    /// <summary>
    /// Lays out one team's creatures around that team's spawn point on the tile. A TeamB boss is
    /// first moved to the boss spawn and removed from the caller's list, so only the first such
    /// boss is handled and the list is shorter afterwards.
    /// </summary>
    public void Order(List<CombatCreatureController> creatures, WorldTile tile, bool isDungeon = false, AnimationCurve positionCurve = null)
    {
        if (combatCreatures == null)
        {
            combatCreatures = new List<CombatCreatureController>();
        }

        for (int i = 0; i < creatures.Count; i++)
        {
            if (creatures[i].MetaData.IsBoss && creatures[i].GameData.Team == TeamType.TeamB)
            {
                creatures[i].transform.position = tile.positions.TeamBBossSpawn.position;
                creatures.Remove(creatures[i]);
                break;
            }
        }

        if (creatures.Count <= 0)
        {
            return;
        }

        // The team of the first remaining creature picks the spawn point, so the list is expected
        // to hold a single team.
        Vector3 spawnPos = creatures[0].GameData.Team == TeamType.TeamA ? tile.positions.TeamASpawn.position : tile.positions.TeamBSpawn.position;

        // Centres the row on the spawn point. With 3 creatures and friendlyGap 4: len 2, gap 4,
        // first x offset -4, giving -4, 0, 4. With 4: len 4, gap 5, first offset -10 + 2.5, giving
        // -7.5, -2.5, 2.5, 7.5.
        bool isOdd = creatures.Count % 2 != 0;
        int len = creatures.Count - 1 + (isOdd ? 0 : 1);
        float gap = isOdd ? friendlyGap : friendlyGap + 1;
        Vector3 firstPos = spawnPos - new Vector3(len * gap / 2f, 0, 0) + new Vector3(isOdd ? 0 : gap / 2, 0, 0);

        for (int i = 0; i < creatures.Count; i++)
        {
            Vector3 currPos = firstPos + new Vector3(gap * i, 0, 0);

            // The curve is sampled at t from 0 to 1 along the row and scales a z offset of up to
            // len * 1.5; without a curve every creature keeps a z offset of 0. A lone creature
            // uses 0.5, but its len is 0, so it gets no offset either.
            float multi = 0;
            if (creatures.Count == 1)
            {
                multi = .5f;
            }
            else
            {
                float t = 1.0f / (creatures.Count - 1) * i;
                if (positionCurve != null)
                {
                    multi = positionCurve.Evaluate(t);
                }
            }

            currPos.z += Mathf.Lerp(0, len * 1.5f, multi);

            creatures[i].transform.position = currPos;
            // Stores how far this creature sits from the spawn point.
            Vector3 positionOffset = spawnPos - currPos;
            creatures[i].OffsetPosition = positionOffset;
        }
    }

    /// <summary>
    /// Linear search by metadata id; returns null when nothing matches.
    /// </summary>
    public CombatCreatureController GetCombatCreatureById(string id)
    {
        for (int i = 0; i < combatCreatures.Count; i++)
        {
            if (combatCreatures[i].MetaData.id == id)
            {
                return combatCreatures[i];
            }
        }

        return null;
    }
    /// <summary>
    /// Marks the creatures the invoker may target, counting only living ones. A direct attack
    /// targets the other team, a Self ability only the invoker, and any other ability filters by
    /// the ability's TargetTeam.
    /// </summary>
    public void OnTargetSelectionStarted(ContractUserActionInput input)
    {
        CreatureGameData invoker = CombatManager.GetCreatureById(input.invokerId);
        CombatAction combatAction = invoker.Metadata.AbilityData;

        List<CombatCreatureController> combatCreaturesData = CombatCreatures.FindAll(i => i.GameData.IsAlive);

        if (input.actionId == "direct_attack")
        {
            combatCreaturesData = combatCreaturesData.Where(i => i.GameData.Team != invoker.Team).ToList();
        }
        else if (combatAction.TargetType == TargetType.Self)
        {
            combatCreaturesData = combatCreaturesData.Where(i => i.GameData.Id == input.invokerId).ToList();
        }
        else
        {
            combatCreaturesData = combatCreaturesData.Where(i =>
            combatAction.TargetTeam == Team.Same ?
            i.GameData.Team == invoker.Team :
            i.GameData.Team != invoker.Team).ToList();
        }

        // When targeting the other team, taunted creatures take over: if any candidate is taunted,
        // only the taunted ones stay selectable; if none is, the list is unchanged.
        if (combatAction.TargetTeam == Team.Other || input.actionId == "direct_attack")
        {
            var taunted = combatCreaturesData.FindAll(i => i.GameData.IsTaunted);
            if (taunted.Count > 0)
                combatCreaturesData = taunted;
        }

        // Everything is deselected first so that a mark from an earlier selection does not stay on
        // a creature that is no longer valid.
        for (int i = 0; i < CombatCreatures.Count; i++)
        {
            CombatCreatures[i].Deselect();
        }

        for (int i = 0; i < combatCreaturesData.Count; i++)
        {
            combatCreaturesData[i].Select(invoker);
        }
    }

    public void EnableAllControllers()
    {
        for (int i = 0; i < CombatCreatures.Count; i++)
        {
            CombatCreatures[i].SelectOnlyContainer();
        }
    }

    /// <summary>
    /// Null entries are skipped, since creature objects may have been destroyed while still listed.
    /// </summary>
    public void OnTargetDeselected()
    {
        for (int i = 0; i < CombatCreatures.Count; i++)
        {
            if (CombatCreatures[i] != null)
                CombatCreatures[i].Deselect();
        }
    }

    /// <summary>
    /// Forwards the action to the invoker's controller. Nothing happens when no spawned creature
    /// has that id.
    /// </summary>
    private void OnActionInvoked(ActionPassData actionPassData)
    {
        CombatCreatureController instance = GetCombatCreatureById(actionPassData.data.invoker);
        instance?.InvokeAction(actionPassData);
    }

    /// <summary>
    /// Polls every frame until each non-null living creature reports its model ready, then runs the
    /// callback once. Dead or destroyed creatures are skipped, so an empty list finishes on the
    /// first check.
    /// </summary>
    public IEnumerator WaitForModels(Action callback)
    {
        yield return new WaitUntil(() =>
        {
            for (int i = 0; i < CombatCreatures.Count; i++)
            {
                if (CombatCreatures[i] == null)
                    continue;

                if (CombatCreatures[i].GameData.IsAlive)
                    if (!CombatCreatures[i].CreatureIsReady)
                        return false;
            }
            return true;
        });

        callback.Invoke();
    }

    #endregion
}
