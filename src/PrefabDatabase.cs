/*
 * Asset collecting shared prefabs and tuning values. It holds start and end offsets and rotations
 * for the regular and boss cases, an intro video, ability effect prefabs keyed by id, footstep
 * particle settings keyed by surface name, and other single prefabs. Both lookup methods return
 * null instead of throwing when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

[CreateAssetMenu(fileName = "Prefabs Database", menuName = "Scriptable objects/Database/Prefabs", order = 0)]

public class PrefabDatabase : ScriptableObject
{
    public Vector3 startOffset = new Vector3(0,0,0);
    public Vector3 endOffset = new Vector3(0, 0,0);

    public Vector3 startOffsetRotation = new Vector3(0, 0, 0);
    public Vector3 endOffsetRotation = new Vector3(0, 0, 0);


    public Vector3 startOffsetBoss = new Vector3(0, 0, 0);
    public Vector3 endOffsetBoss = new Vector3(0, 0, 0);

    public Vector3 startOffsetBossRotation = new Vector3(0, 0, 0);
    public Vector3 endOffsetBossRotation = new Vector3(0, 0, 0);

    public VideoClip introVideo;
    public TrajectoryRenderer TrajectoryRenderer;

    public AbilityEffectsContainer Effects;
    public TargetPointer MoveTarget;

    public List<FootstepToId> FootstepParticles;
    public GameObject Chest;

    public DungeonSpinEffects DungeonSpinFxes;
    public GameObject ClickCatcher;
    public SerializableDictionary<string, ZeeVfxSystem> defaultAbilityEffects;
    public GameObject switchLobbyChar;

    public GameObject GetAbilityPrefab(string id)
    {
        // A null or empty id returns before the dictionary is touched.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        // Effects may be unassigned, so it is checked before ContainsKey.
        if (Effects != null && Effects.ContainsKey(id))
        {
            return Effects[id];
        }
        return null;
    }

    public FootstepToId GetFootstepPrefab(NavMeshAgentBehaviour.WorldSurfaceType surface)
    {
        // The surface enum's name is the id searched for; the scan returns the first entry with
        // that id, or null.
        string target = surface.ToString();
        for (int i = 0; i < FootstepParticles.Count; i++)
        {
            if (FootstepParticles[i].id == target)
            {
                return FootstepParticles[i];
            }
        }
        return null;
    }
}

[Serializable]
public class FootstepToId
{
    public string id;
    public string poolingId;
    /// <summary>
    /// New entries start with an offset of 0.15.
    /// </summary>
    public float spawnOffset = 0.15f;
}

[Serializable]
public class AbilityEffectsContainer : SerializableDictionary<string, GameObject>
{
}

[Serializable]
public class DungeonSpinEffects : SerializableDictionary<string, GameObject>
{
}
