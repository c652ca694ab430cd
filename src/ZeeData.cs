/*
 * Character asset that pairs data set in the Inspector (speed scale, body asset references,
 * sounds, attribute names) with server stats. The identity flags and the level-based damage,
 * defense and hit points are passed through to serverStats. Abilities are kept as ids and resolved
 * through Database.Characters each time AllActions or GetAbility is read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "Character", menuName = "Scriptable objects/Characters/Character", order = 0)]
public class ZeeData : ScriptableObject
{
    /// <summary>
    /// Private but serialized, so it is set in the Inspector and read only through Speed.
    /// </summary>
    [SerializeField][Range(0.5f, 1.5f)] private float speedScale = 1f;

    public FileManager.ZeeServerData serverStats;
    public string id { get { return serverStats.id; } }
    public bool isMob { get { return serverStats.isMob; } }
    public bool isBoss { get { return serverStats.isBoss; } }
    /// <summary>
    /// Speed is 7 times speedScale, so 1.2 gives 8.4; a scale at or below 0.05 falls back to 7.
    /// </summary>
    public float Speed { get { return speedScale > 0.05f ? 7 * speedScale : 7; } }
    public int GetDamage(int level) { return serverStats.GetDamage(level); }
    public int GetDefense(int level) { return serverStats.GetDefense(level); }
    public int GetHitpoints(int level) { return serverStats.GetHp(level); }

    public List<AssetReference> bodyAssets;
    

    public List<CombatAction> AllActions
    {
        get
        {
            // The result always has three slots, one per evolution, and a missing second or third
            // ability repeats the first, so abilities ["a"] give [a, a, a].
            List<CombatAction> actions = new List<CombatAction>();
            // An empty ability list puts null in the first slot, and the next two repeat it.
            actions.Add(serverStats.abilities.Length >= 1 ? Database.Characters.GetCombatAction(serverStats.abilities[0]) : null);

            actions.Add(serverStats.abilities.Length >= 2 ? Database.Characters.GetCombatAction(serverStats.abilities[1]) : actions[0]);
            actions.Add(serverStats.abilities.Length >= 3 ? Database.Characters.GetCombatAction(serverStats.abilities[2]) : actions[0]);
            return actions;
        }
    }
    /// <summary>
    /// An evolution past the end of the list falls back to the first ability: with two ids,
    /// evolution 3 gives 3-1=2, which is at least 2, so the first is returned.
    /// </summary>
    public CombatAction GetAbility(int evolution)
    {
        // With an empty ability list and evolution 1 or above there is no ability to fall back to.
        if (evolution - 1 >= serverStats.abilities.Length)
        {
            return serverStats.abilities.Length > 0 ? Database.Characters.GetCombatAction(serverStats.abilities[0]) : null;
        }
        // For evolutions 1 to 3 this switch is reached only when the list holds at least that many
        // ids; evolution 0 or below lands in default and returns the first ability.
        switch (evolution)
        {
            case 1:
                if(serverStats.abilities.Length < 1)
                {
                    return null;
                }
                return Database.Characters.GetCombatAction(serverStats.abilities[0]);
            case 2:
                if (serverStats.abilities.Length < 2)
                {
                    return Database.Characters.GetCombatAction(serverStats.abilities[0]);
                }
                return Database.Characters.GetCombatAction(serverStats.abilities[1]);
            case 3:
                if (serverStats.abilities.Length < 3)
                {
                    return Database.Characters.GetCombatAction(serverStats.abilities[0]);
                }
                return Database.Characters.GetCombatAction(serverStats.abilities[2]);
            default:
                if (serverStats.abilities.Length < 1)
                {
                    return null;
                }
                return Database.Characters.GetCombatAction(serverStats.abilities[0]);
        }
    }


    public AudioData OnHit;
    public AudioData OnDeath;
    public AudioData OnSelect;
    public AudioData OnRun;
    public bool customDirectAttack;
    public CombatAction CustomDirectAttack;

    public string[] attributeNames;
}
