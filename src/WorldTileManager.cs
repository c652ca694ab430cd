/*
 * Builds the combat world out of pooled tile objects and drives the transitions between them.
 * Tiles are looked up by tileId in TileReferences, taken from the pool under the matching
 * poolingId, and reset. Dungeon tiles are chained end to end along z through endPosition and
 * appended to Tiles in order. MoveFromStageToStage animates gates, characters, camera, light and
 * audio from Tiles[stage-1] to Tiles[stage] and returns the length of the sequence. When
 * CombatManager reports a finished move, the tile before LastTile goes back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using Random = UnityEngine.Random;

public class WorldTileManager : MonoBehaviour
{
    /// <summary>
    /// Maps a tile name used in code and dungeon data to the pooling id its instances are stored
    /// under.
    /// </summary>
    [System.Serializable]
    public class WorldTileReference
    {
        public string tileId;
        public string poolingId;
    }
    public Vector3 startingPosition;
    public List<WorldTileReference> TileReferences;

    public List<WorldTile> Tiles;

    public AnimationCurve positionCurve;
    public AnimationCurve movementCurve;

    /// <summary>
    /// Where the next chained tile begins. It is reset to startingPosition when the first dungeon
    /// tile is added.
    /// </summary>
    private Vector3 endPosition;

    private void OnEnable()
    {
        CombatManager.MoveToNextStageEnded += MoveToNextStageEnded;
    }
    private void OnDisable()
    {
        CombatManager.MoveToNextStageEnded -= MoveToNextStageEnded;
    }

    /// <summary>
    /// Returns the tile just left to the pool; with LastTile 3, Tiles[2] goes back. The slot stays
    /// in Tiles, so later indexes still match stages.
    /// </summary>
    private void MoveToNextStageEnded()
    {
        if (CombatManager.Instance.LastTile <= 0)
            return;


        int last = CombatManager.Instance.LastTile - 1;

        if (Tiles.Count > last && Tiles[last] != null)
            Pooling.ReturnObject(Tiles[last].gameObject);
    }

    /// <summary>
    /// Takes one instance of every referenced tile and parks it at 99999 on each axis, far from the
    /// scene. Each instance goes back to the pool after 0.25 seconds.
    /// </summary>
    public void EnsureTiles()
    {
        for (int i = 0; i < TileReferences.Count; i++)
        {
            WorldTile instance = GetTile(TileReferences[i].tileId);
            instance.transform.position = new Vector3(99999, 99999, 99999);
            LeanTween.delayedCall(0.25f, ()=> {
                Pooling.ReturnObject(instance.gameObject);
            });
        }
    }
    public void DestroyTiles()
    {
        for (int i = 0; i < TileReferences.Count; i++)
            Pooling.DestroyItemsWithId(TileReferences[i].poolingId);
    }
    /// <summary>
    /// Direct index into Tiles, which throws for an index outside the list.
    /// </summary>
    public WorldTile GetTile(int tile)
    {
        return Tiles[tile];
    }
    /// <summary>
    /// Linear search in which the first match wins when ids repeat; an unknown id returns null.
    /// </summary>
    public WorldTileReference GetTileReference(string tileId)
    {
        for (int i = 0; i < TileReferences.Count; i++)
        {
            if (TileReferences[i].tileId == tileId)
            {
                return TileReferences[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Pooled tiles are reused, so their enter and leave objects and gate animator are reset before
    /// one is handed out. The Open trigger is cleared, and Rebind returns the animator to its
    /// default state. An unknown id returns null without touching the pool.
    /// </summary>
    public WorldTile GetTile(string id)
    {
        WorldTileReference reference = GetTileReference(id);
        if (reference == null)
            return null;

        var obj = Pooling.GetObject(reference.poolingId).GetComponent<WorldTile>();
        obj.ResetOnEnterObjects();
        obj.ResetOnLeaveObjects();
        obj.Gates.ResetTrigger("Open");
        obj.Gates.Rebind();

        return obj;

    }

    /// <summary>
    /// Snaps the camera to the tile's boss or normal camera anchor. With introAnimation the camera
    /// is then moved 10 units back along local z and eases to the anchor over 2.5 seconds, so a
    /// target at local z 5 starts at -5.
    /// </summary>
    public void SetCameraPositionInstant(WorldTile tile, GameCamera cam, bool hasBoss, bool introAnimation = false)
    {
        Transform camToUse = hasBoss ? tile.positions.CameraBossPosition.transform : tile.positions.CameraPosition.transform;
        cam.SetCameraPositionAndRotation(camToUse.position, camToUse.localEulerAngles, hasBoss, true);

        if (introAnimation)
        {
            var toPos = cam.transform.localPosition;
            var from = toPos;

            toPos.Set(toPos.x, toPos.y, toPos.z - 10);
            cam.transform.localPosition = toPos;

            LeanTween.moveLocal(cam.gameObject, from, 2.5f).setEaseOutSine();
        }
    }
    public void SetLight(WorldTile tile, float delay, Camera cam, Light sunlight, bool instant = false, bool ignoreSounds = false)
    {
        // The instant path applies field of view, light intensity, rotation, shadow strength and
        // ambient colours at once. Unless ignoreSounds is set, it also plays the intro clip, calls
        // PlayBackgroundMusic with null, starts the ambience loop, and starts the background loop
        // after introDelay seconds.
        if (instant)
        {
            var fieldView = tile.settings.fieldOfView;
            var intensity = tile.settings.directionalLightIntensity;
            var rotation = tile.settings.lightRotation;
            cam.fieldOfView = fieldView;
            sunlight.intensity = intensity;
            
            sunlight.transform.localEulerAngles = rotation;
            sunlight.shadowStrength = tile.settings.shadowStrength;

            tile.settings.SetRenderColors();

            if (!ignoreSounds)
            {
                tile.settings.introClip?.Play();
                GameManager.Audio.PlayBackgroundMusic(null);
                GameManager.Audio.PlayAmbience(tile.settings.ambienceLoop, true);
                LeanTween.delayedCall(tile.settings.introDelay, () =>
                {
                    GameManager.Audio.PlayBackgroundMusic(tile.settings.backgroundLoop, true);
                });
            }
        }
        else
        {
           
            // Start values are read at call time, not when the delayed tween begins. Anything that
            // changes these properties during the delay is overwritten from the tween's first
            // frame.
            float startFieldOfView = cam.fieldOfView;
            int endFieldOfView = tile.settings.fieldOfView;

            float startSunlight = sunlight.intensity;
            float endSunlight = tile.settings.directionalLightIntensity;

            float startShadow = sunlight.shadowStrength;
            float endShadow = tile.settings.shadowStrength;

            var startRot = sunlight.transform.localEulerAngles;
            var endRot = tile.settings.lightRotation;

            var startColor1 = RenderSettings.ambientSkyColor;
            var startColor2 = RenderSettings.ambientEquatorColor;
            var startColor3 = RenderSettings.ambientGroundColor;

            // One one-second tween drives every property from 0 to 1. Rotation uses Slerp between
            // the two Euler rotations, so it turns the short way instead of lerping each angle on
            // its own.
            LeanTween.value(gameObject, f => {
                cam.fieldOfView = Mathf.Lerp(startFieldOfView, endFieldOfView, f);
                sunlight.intensity = Mathf.Lerp(startSunlight, endSunlight, f);
                sunlight.shadowStrength = Mathf.Lerp(startShadow, endShadow, f);
                sunlight.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(startRot), Quaternion.Euler(endRot), f);

                RenderSettings.ambientSkyColor = Color.Lerp(startColor1, tile.settings.SkyColorHdr, f);
                RenderSettings.ambientEquatorColor = Color.Lerp(startColor2, tile.settings.EquatorColorHdr, f);
                RenderSettings.ambientGroundColor = Color.Lerp(startColor3, tile.settings.GrounColorHdr, f);
            }, 0, 1 , 1).setDelay(delay);
        }
    }

    /// <summary>
    /// Moves from Tiles[stage-1] to Tiles[stage], so stage must be at least 1 and both tiles must
    /// exist. With these values the gates open at 0 and the camera moves from 0 to 2. Enter and
    /// leave objects and the forward run start at 0.33, the light blends from 1 to 2, and
    /// characters run back in from 2.5 to 3.5. The result is 0 + 1 + 2 - 0.5 + 1 + 1 = 4.5 seconds.
    /// </summary>
    public float MoveFromStageToStage(int stage, GameCamera gameCamera, bool containsBoss)
    {
        WorldTile oldTile = Tiles[stage - 1];

        float moveDelay = 0;

        float cameraMoveTime = 2;
        float cameraDelay = 0;

        float gateDelayed = moveDelay + 0.33f;

        float charToLocationTime = 2.0f;
        float charToLocationDelay = 4.0f;

        float charToStartTime = 1.0f;
        float lightDelay = 1f;
        float audioDelay = 1f;
        float returningDelay = 0.5f;
        float loopDelay = 1f;
        // Only living main-team creatures with a body take part, and the list is taken once when
        // the transition starts.
        List<CombatCreatureController> characters = CombatManager.Instance.combatCreatureListController.CombatCreatures.Where(find => find.GameData.Team == CombatSettings.MainTeam 
                                                                                                    && find.GameData.IsAlive == true 
                                                                                                    && find.Body != null).ToList();

        //Gates open
        LeanTween.delayedCall(moveDelay + cameraDelay, () => {
            oldTile.OpenGates();   
        });
        Tiles[stage].OpenOnEnterObjects(moveDelay + gateDelayed);
        Tiles[stage-1].OpenOnLeaveObjects(moveDelay + gateDelayed);
        Tiles[stage].settings.runningSound?.Play();
        //Moving characters
        foreach (var characterCtrl in characters)
        {
            // Each character runs 20 units forward on z from where it currently stands.
            var from = characterCtrl.transform.position;
            var to = from;
            to.z += 20;
            MoveCharacterToTarget(characterCtrl, from, to , charToLocationTime, moveDelay + gateDelayed, LeanTweenType.easeInOutSine, OnMovementComplete);
        }
        //Camera settings
        Transform camTo = containsBoss ? Tiles[stage].positions.CameraBossPosition : Tiles[stage].positions.CameraPosition;
        gameCamera.SetCameraPositionAndRotation(camTo.position, camTo.localEulerAngles, containsBoss, false, cameraMoveTime, moveDelay + cameraDelay);

        //Light settings
        SetLight(Tiles[stage], moveDelay + lightDelay, CombatManager.Instance.mainCamera.camera, CombatManager.Instance.SunLight);

        //Moving characters back
        foreach (var characterCtrl in characters)
        {
            // Each character is placed 20 units short of its spawn point on the new tile, which is
            // TeamASpawn minus its own offset, and runs in to that point. MoveCharacterToTarget
            // cancels the character's tweens first, so this move takes over from the forward run,
            // which ended at 2.33.
            var start_pos = Tiles[stage].positions.TeamASpawn.transform.position - characterCtrl.OffsetPosition;
            var end_pos = start_pos;

            end_pos.z -= 20;
            // On arrival the status bar is shown again and the animator is rebound before the idle
            // trigger, so it restarts from its default state.
            MoveCharacterToTarget(characterCtrl, end_pos, start_pos, charToStartTime, moveDelay + lightDelay + cameraMoveTime - returningDelay, LeanTweenType.easeOutCirc, () =>
            {
                characterCtrl.Statusbar.ToggleVisibility(true);
                characterCtrl.Body.Animator.Rebind();
                characterCtrl.Body.TriggerAnimation(BodyBehaviour.AnimationType.Idle);
            });
        }

        //Play audio and loop background music
        LeanTween.delayedCall(moveDelay, () => {
            Tiles[stage].settings.introClip?.Play();
            GameManager.Audio.PlayBackgroundMusic(null);
            GameManager.Audio.PlayAmbience(Tiles[stage].settings.ambienceLoop, true);
            LeanTween.delayedCall(Tiles[stage].settings.introDelay, () =>
            {
                GameManager.Audio.PlayBackgroundMusic(Tiles[stage].settings.backgroundLoop, true);
            });
        });
        void OnMovementComplete()
        {
           
        }
        return moveDelay + lightDelay + cameraMoveTime - returningDelay + charToStartTime + loopDelay;
    }

    /// <summary>
    /// The start position and the Move animation are applied only when the delay ends. Any tweens
    /// already running on the character are cancelled before the new move starts.
    /// </summary>
    void MoveCharacterToTarget(CombatCreatureController ctrl, Vector3 from, Vector3 to, float time, float delay, LeanTweenType easeType, System.Action OnComplete)
    {
        LeanTween.delayedCall(delay, () =>
        {
            ctrl.transform.position = from;
            ctrl.Body.TriggerAnimation(BodyBehaviour.AnimationType.Move);
            LeanTween.cancel(ctrl.gameObject);
            LeanTween.move(ctrl.gameObject, to, time).setEase(easeType).setOnComplete(OnComplete);
        });
    }
    /// <summary>
    /// Existing tiles are destroyed rather than pooled, and the arena tile becomes the only entry
    /// in Tiles. Light, with sounds, and the camera are applied instantly, but only when a
    /// CombatManager exists.
    /// </summary>
    public void CreateMultiplayerWorld()
    {
        ClearTiles();
        var pvpTile = GetTile("pvp_arena");
        pvpTile.transform.SetParent(transform);

        if (Tiles == null)
            Tiles = new List<WorldTile>();

        pvpTile.transform.position =  startingPosition;

        Tiles.Add(pvpTile);

        if (CombatManager.Instance != null)
        {
            SetLight(pvpTile, 0f, CombatManager.Instance.mainCamera.camera, CombatManager.Instance.SunLight, true);
            SetCameraPositionInstant(pvpTile, CombatManager.Instance.mainCamera, false);
        }
    }
    /// <summary>
    /// Keeps dungeon tiles laid out one ahead of combat. Tile index 0 resets the chain to
    /// startingPosition and builds and shows the current tile, with instant light and an intro
    /// camera move. Every call then adds the next tile if one remains. stageProgress01 is stage
    /// divided by the number of entries in dungeon.dungeonsList, clamped to 0..1; with 4 entries
    /// and stage 1 it is 0.25.
    /// </summary>
    public void AddDungeonLevel(bool isBoss, int tileIdx ,int stage, DungeonConfig dungeon, PlayContext initData)
    {
        int currentIdx = tileIdx;
        int nextIdx = tileIdx + 1;

        int stageIdx = stage - 1;
        int nextStageId = stage;

        float stageProgress01 = Mathf.InverseLerp(0f, dungeon.dungeonsList.Count, stage);

        if (Tiles == null)
            Tiles = new List<WorldTile>();

        //Check if first
        bool isFirst = currentIdx == 0;
        if (isFirst)
        {
            endPosition = startingPosition;

            // A tile counts as last when the level is a boss or its index is the dungeon's final
            // tile, and last tiles fall back to the cave visual.
            bool isLast = (isBoss) || (stageIdx == dungeon.dungeonsList[initData.dungeonIndex].TotalTiles - 1);
            WorldTile currentInst = GetTileInstance(initData.dungeonIndex, stageIdx, isLast, stageProgress01);
            InitializeTile(currentInst);
            currentInst.settings.SetRenderColors();
            SetLight(currentInst, 0f, CombatManager.Instance.mainCamera.camera, CombatManager.Instance.SunLight, true);
            SetCameraPositionInstant(currentInst, CombatManager.Instance.mainCamera, isBoss, true);
        }


        //Spawn next tile
        if (nextIdx < dungeon.dungeonsList[initData.dungeonIndex].TotalTiles)
        {
            // For example, with TotalTiles 5 and stage 4, nextStageId 4 equals 5 - 1, so the next
            // tile is treated as last.
            bool isLast = (isBoss) || (nextStageId == dungeon.dungeonsList[initData.dungeonIndex].TotalTiles - 1);
            WorldTile nextInst = GetTileInstance(initData.dungeonIndex, nextStageId, isLast, stageProgress01);
            InitializeTile(nextInst);
        }
    }

    /// <summary>
    /// Centres the tile half its MapSize past the current chain end, then moves the chain end to
    /// the tile's MapEnd marker. With the end at z 0 and MapSize 40, the tile sits at z 20 and the
    /// next tile is placed after its MapEnd.
    /// </summary>
    void InitializeTile(WorldTile tile)
    {
        tile.transform.SetParent(transform);
        tile.transform.position = endPosition + new Vector3(0, 0, tile.MapSize / 2);
        endPosition = tile.positions.MapEnd.transform.position;
        tile.Initialize();
        Tiles.Add(tile);
    }
    /// <summary>
    /// A non-empty predefined visual for the stage wins. Otherwise, and for stages beyond the
    /// predefined list, a last tile is "cave", and other tiles are "forest" while t is below 0.5
    /// and "desert" from 0.5 up. The isBoss parameter receives the caller's isLast value.
    /// </summary>
    WorldTile GetTileInstance(int dungeonIndex, int stageIndex, bool isBoss, float t)
    {
        WorldTile newTileInstance = null;
        DungeonInfo dg = Database.Dungeons.ActiveDungeon.config.dungeonsList[dungeonIndex];
        if (stageIndex < dg.predefinedTiles.Count)
        {
            string tileVisual = dg.predefinedTiles[stageIndex].tileVisual;
            if (!string.IsNullOrEmpty(tileVisual))
                newTileInstance = GetTile(tileVisual);
            else
            {
                if (isBoss)
                    newTileInstance = GetTile("cave");
                else if (t < 0.5f)
                    newTileInstance = GetTile("forest");
                else
                    newTileInstance = GetTile("desert");
            }
        }
        else
        {
            if (isBoss)
                newTileInstance = GetTile("cave");
            else if (t < 0.5f)
                newTileInstance = GetTile("forest");
            else
                newTileInstance = GetTile("desert");
        }

        return newTileInstance;
    }
    /// <summary>
    /// Uses Destroy in play mode and DestroyImmediate in the editor, where Destroy isn't allowed.
    /// Tiles are destroyed, not returned to the pool, and the list is then emptied.
    /// </summary>
    public void ClearTiles()
    {
        if (Tiles == null) return;
        foreach (var tile in Tiles)
        {
            if (Application.isPlaying)
            {
                if (tile != null)
                    Destroy(tile.gameObject);
            }
            else
            {
                if (tile != null)
                    DestroyImmediate(tile.gameObject);
            }
        }

        Tiles.Clear();
    }
}
