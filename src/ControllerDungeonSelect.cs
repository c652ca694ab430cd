/*
 * Runs the dungeon selection scene. On open it swaps the main view for the dungeon view, flies the
 * camera in and spawns up to three team creatures as models. Starting a dungeon spins and lifts
 * those models, then 1.5 seconds later asks the battle connection to play the stored bracket and
 * dungeon. OnMoveCharactersToPortal flies the models into the portal and destroys them. Closing
 * restores the main view and portal visuals and destroys any models that remain. The items list
 * ties spawning, animation and cleanup together.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControllerDungeonSelect : PopupController
{
    public CreatureController           ControllerPrefab;

    //The team looking at
    List<CreatureController> items;

    //Data
    [HideInInspector]
    public int selectedBracket = -1;
    /// <summary>
    /// OnReadyToPlay reads this field and selectedBracket, and both stay -1 unless set from
    /// outside. OnStartDungeonAnimations takes its index from the view instead.
    /// </summary>
    [HideInInspector]
    public int selectedDungeon = -1;

    public override void OnOpen(PopupController previous = null, int layer = 0)
    {
        base.OnOpen(previous,layer);

        // The cursor hotspot is the texture size scaled by the stored offset. For example, a 32 by
        // 32 texture with offset (0.5, 0.5) gives hotspot (16, 16).
        var defaultArrow_texture = Database.Sprites.cursorTextures.GetTextureById("Default", true);
        Cursor.SetCursor(defaultArrow_texture.texture, new Vector2(defaultArrow_texture.texture.width * defaultArrow_texture.offset.x,
            defaultArrow_texture.texture.height * defaultArrow_texture.offset.y), CursorMode.Auto);

        Camera dungeonCamera = MainManager.Instance.DungeonCamera;
        // The dungeon view replaces the main camera rig and the main UI content, and OnClose
        // reverses each of these switches.
        MainManager.Instance.DungeonView.gameObject.SetActive(true);
        MainManager.Instance.MainCamera.transform.parent.gameObject.SetActive(false);
        UIMain.Instance.Content.gameObject.SetActive(false);
        UIMain.Instance.ToggleDynamicContent(false);

        // The camera starts one unit along x from its rest position and eases back to it over 1.5
        // seconds.
        dungeonCamera.transform.localPosition = MainManager.Instance.originalPosOfDungeonCamera + new Vector3(1f,0,0);
        LeanTween.moveLocal(dungeonCamera.gameObject, MainManager.Instance.originalPosOfDungeonCamera, 1.5f).setEaseOutSine();

        if (items == null)
            items = new List<CreatureController>();


      
        // Display the current client's team - or a corresponding bracket team if first time dungeon
        List<string> teamCreatures = GameManager.Data.CurrentTeamCreatures;
        
        // Only the first three team entries are shown. An id with no matching creature is skipped
        // but still uses its slot, so creature i always stands at dungeonPositions[i].
        for (int i = 0; i < teamCreatures.Count; i++)
        {
            if (i >= 3)
                break;

            string id = teamCreatures[i];
            var meta = GameManager.Data.Creatures.FirstOrDefault(find => find.id == id);

            if (meta != null)
            {
                var pos = MainManager.Instance.dungeonPositions[i].transform.position;
                var item = Instantiate(ControllerPrefab);
                item.transform.eulerAngles = new Vector3(0, -90, 0);
                // The callback is registered before Init, so the layer change also applies if the
                // model finishes loading during Init.
                item.AddLoadedCallback(OnLoadedModel);
                item.Init(meta, "", 0);
                item.transform.position = pos;
                items.Add(item);
            }
          
        }

        MainManager.Instance.dungeonsPortal.OnHoverExit(false);

        GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.DungeonViewBackground, false);
    }
    //Start FX
    public void OnStartDungeonAnimations()
    {
        var selectedDungeon = this.ViewInstance<ViewDungeonSelect>().SelectedDungeon;
        var dungeon = Database.Dungeons.ActiveDungeon.config.dungeonsList[selectedDungeon];
        bool containsBoss = dungeon.ContainsBoss();
        // The spin effect key is "dungeon" when the dungeon has a boss. Otherwise it is the first
        // tile's visual, falling back to "default" when that is empty.
        string visual = dungeon.FirstTileVisual();

        if (containsBoss)
            visual = "dungeon";

        if (string.IsNullOrEmpty(visual))
            visual = "default";

        for (int i = 0; i < items.Count; i++)
        {
            GameObject animTarget = items[i].gameObject;
            var spinFx = Instantiate(Database.Prefabs.DungeonSpinFxes[visual]);
            spinFx.transform.SetParent(animTarget.transform);
            spinFx.transform.localPosition = new Vector3(0, 1.2f, 0);
            // A loop count of -1 spins the creature with no end. The spin is cancelled only when
            // OnMoveCharactersToPortal's move completes.
            LeanTween.rotateAround(animTarget, Vector3.up, 360, 0.5f).setLoopCount(-1);
            LeanTween.move(animTarget, animTarget.transform.position + new Vector3(0, 1, 0), 1);
            Database.Audio.DungeonPlayFly.Play();
        }

        MainManager.Instance.dungeonsPortal.OnHoverEnter(false);
        LeanTween.delayedCall(1.5f, ()=> {

            //Move
            OnReadyToPlay();
         
        } );
    }
    /// <summary>
    /// The value 1.5 is passed through to PlayDungeon unchanged.
    /// </summary>
    public void OnReadyToPlay()
    {
        GameManager.Connection.Battle.PlayDungeon(selectedBracket, selectedDungeon, 1.5f);
    }

    public void OnMoveCharactersToPortal()
    {
        for (int i = 0; i < items.Count; i++)
        {
            GameObject animTarget = items[i].gameObject;
            // Each creature flies to the portal target over one second, starting 0.1 seconds after
            // the one before it, so index 2 starts at 0.2. On arrival all its tweens, including
            // the endless spin, are cancelled before the object is destroyed.
            LeanTween.move(animTarget, MainManager.Instance.dungeonAnimationTarget.transform.position, 1).setEaseInBack().setDelay(0.1f * i).setOnComplete(() => {
                LeanTween.cancel(animTarget);
                Destroy(animTarget);
            });
        }
    }

    /// <summary>
    /// Sets layer 10 on the model root and its direct children only, so deeper descendants keep
    /// their layer.
    /// </summary>
    private void OnLoadedModel(GameObject model)
    {
        model.layer = 10;
        for (int i = 0, count = model.transform.childCount; i < count; i++)
            model.transform.GetChild(i).gameObject.layer = 10;
    }
    /// <summary>
    /// MainManager and UIMain are each checked for null, so the rest of the cleanup still runs
    /// without them.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        if (MainManager.Instance != null)
        {
            MainManager.Instance.DungeonView.gameObject.SetActive(false);
            MainManager.Instance.MainCamera.transform.parent.gameObject.SetActive(true);
            MainManager.Instance.dungeonsPortal.OnHoverExit(false);

            // Resets each portal item's colour-over-lifetime gradient and the portal light to
            // their "default" entries.
            for (int i = 0; i < MainManager.Instance.dungeonsPortal.items.Count; i++)
            {
                var colorOverLifetime = MainManager.Instance.dungeonsPortal.items[i].colorOverLifetime;
                colorOverLifetime.color = Database.Colors.PortalParticles.GetGradient("default");
            }


            MainManager.Instance.dungeonsPortal.PointLightPortal.color = Database.Colors.PortalPointLights.GetColor("default");
        }

        if (UIMain.Instance != null)
        {
            UIMain.Instance.Content.gameObject.SetActive(true);
            UIMain.Instance.ToggleDynamicContent(true);
            UIMain.Instance.Init();
        }

        // Models already destroyed by OnMoveCharactersToPortal compare equal to null in Unity and
        // are skipped. The list is then emptied for the next open.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].gameObject != null)
            {
                Destroy(items[i].gameObject);
            }
        }

        items.Clear();
    }
}
