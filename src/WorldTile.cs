using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One combat stage piece. Tiles come from the pool and are laid end to end along +z by
/// WorldTileManager; positions hold the spots for the camera and both teams.
/// </summary>
public class WorldTile : MonoBehaviour
{
    [Serializable]
    public class TilePositions
    {
        public Transform CameraPosition;
        public Transform CameraBossPosition;
        public Transform TeamASpawn;
        public Transform TeamBSpawn;
        public Transform TeamBBossSpawn;
        /// <summary>
        /// Where effects aimed at a whole team land.
        /// </summary>
        public Transform TeamA;
        public Transform TeamB;
        /// <summary>
        /// The far end of the tile, where the next tile starts.
        /// </summary>
        public Transform MapEnd;
    }

    public WorldTileSettings settings;

    /// <summary>
    /// Length of the tile along z.
    /// </summary>
    public float MapSize = 40f;

    public NavMeshAgentBehaviour.WorldSurfaceType surface;

    /// <summary>
    /// The exit gates, opened by the "Open" trigger when the team moves on.
    /// </summary>
    public Animator Gates;

    public TilePositions positions = new TilePositions();

    /// <summary>
    /// Animated objects that open (trigger "Open") as the team enters this tile.
    /// </summary>
    public List<Animator> onEnterObjects = new List<Animator>();

    /// <summary>
    /// Animated objects that open (trigger "Open") as the team leaves this tile.
    /// </summary>
    public List<Animator> onLeaveObjects = new List<Animator>();

    private GameObject _chest;

    /// <summary>
    /// Prepares a tile taken from the pool: a chest left from an earlier fight is removed.
    /// </summary>
    public void Initialize()
    {
        if (_chest != null)
        {
            Destroy(_chest);
            _chest = null;
        }
    }

    public void ResetOnEnterObjects()
    {
        ResetObjects(onEnterObjects);
    }

    public void ResetOnLeaveObjects()
    {
        ResetObjects(onLeaveObjects);
    }

    public void OpenGates()
    {
        Gates.SetTrigger("Open");
    }

    public void OpenOnEnterObjects(float delay)
    {
        OpenObjects(onEnterObjects, delay);
    }

    public void OpenOnLeaveObjects(float delay)
    {
        OpenObjects(onLeaveObjects, delay);
    }

    /// <summary>
    /// Drops the reward chest on this tile where the enemies stood; the chest's animation ends by
    /// telling CombatManager the animations are done.
    /// </summary>
    public void OnOpenChest(GameResultContract result)
    {
        Initialize();

        var spot = positions.TeamBSpawn != null ? positions.TeamBSpawn : transform;
        _chest = Instantiate(Database.Prefabs.Chest, transform);
        _chest.transform.position = spot.position;
        _chest.SetActive(true);

        var chest = _chest.GetComponentInChildren<ChestController>(true);
        chest.Initialize(result);
    }

    private static void ResetObjects(List<Animator> objects)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                objects[i].ResetTrigger("Open");
                objects[i].Rebind();
            }
        }
    }

    private void OpenObjects(List<Animator> objects, float delay)
    {
        LeanTween.delayedCall(delay, () =>
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                {
                    objects[i].SetTrigger("Open");
                }
            }
        });
    }
}
