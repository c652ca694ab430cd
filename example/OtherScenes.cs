// The start: the Combat, Creator and VfxPreview scenes.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The battle: the combat manager with its tile, creature, action and input managers, the camera and the HUD.</summary>
    public static void CombatScene()
    {
        // As in the other scene builders, Kit.SceneInput comes first; then the camera, tagged
        // MainCamera, with a GameCamera pointing at that Camera.
        Kit.SceneInput();
        var camGo = Kit.Obj("GameCamera", null, typeof(Camera), typeof(AudioListener));
        camGo.tag = "MainCamera";
        var cam = camGo.GetComponent<Camera>();
        var gameCamera = camGo.AddComponent<GameCamera>();
        gameCamera.camera = cam;
        // A directional light, later stored in the combat manager as SunLight.
        var sun = Kit.Obj("Sun", null, typeof(Light)).GetComponent<Light>();
        sun.type = LightType.Directional;

        var cm = Kit.Add<CombatManager>("CombatManager");
        var tiles = Kit.Add<WorldTileManager>("WorldTileManager", cm.transform);
        // Tile references come from the pool entries whose genericId starts with "tile_": an entry
        // "tile_grass" gives tileId "grass" (Substring(5) drops the five characters of the prefix)
        // and poolingId "tile_grass". VfxPreviewScene repeats this loop.
        tiles.TileReferences = new System.Collections.Generic.List<WorldTileManager.WorldTileReference>();
        foreach (var entry in Assets.Pooling.Objects)
            if (entry.genericId.StartsWith("tile_"))
                tiles.TileReferences.Add(new WorldTileManager.WorldTileReference { tileId = entry.genericId.Substring(5), poolingId = entry.genericId });
        // Both curves ease from 0 to 1 over one unit of time.
        tiles.positionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        tiles.movementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        var creatures = Kit.Add<CombatCreatureListController>("CombatCreatureListController", cm.transform);
        creatures.CombatCreatureParent = Kit.Obj("Creatures", creatures.transform).transform;
        // The creature template is filled before it is handed over as the prefab, as in
        // VfxPreviewScene.
        var body = Kit.Template("CombatCreature", typeof(BoxCollider), typeof(CombatCreatureController));
        SceneFiller.Fill(body);
        creatures.CombatCreaturePrefab = body.GetComponent<CombatCreatureController>();
        var chest = Assets.Database.prefabDatabase.Chest;
        // The chest is a shared database prefab, so its components are added and filled only while
        // it has no ChestController; building the scene again would otherwise stack a second set.
        if (chest.GetComponent<ChestController>() == null)
        {
            chest.AddComponent<ChestController>();
            chest.AddComponent<ChestAnimatorEvents>();
            chest.AddComponent<ChestClip>();
            SceneFiller.Fill(chest);
        }
        var actions = Kit.Add<CombatActionManager>("CombatActionManager", cm.transform);
        var input = Kit.Add<CombatInputManager>("CombatInputManager", cm.transform);
        input.camera = cam;
        // The sub-managers are created first and only then stored in the combat manager, by field
        // name.
        Kit.Set(cm, "combatActionManager", actions);
        Kit.Set(cm, "combatCreatureListController", creatures);
        Kit.Set(cm, "tileManager", tiles);
        Kit.Set(cm, "combatInputManager", input);
        Kit.Set(cm, "mainCamera", gameCamera);
        Kit.Set(cm, "SunLight", sun);

        var canvas = Kit.Canvas("UICombat");
        var ui = canvas.AddComponent<UICombat>();
        var ct = canvas.transform;
        // The Ready button calls Ready on the combat manager, while the other HUD buttons call
        // methods of UICombat.
        ui.ReadyButton = HudButton("ReadyButton", ct, cm, "Ready");
        ui.autoplay = HudButton("Autoplay", ct, ui, "OnToggleAutoplay");
        HudButton("LeaveMatch", ct, ui, "OnLeaveMatch");
        HudButton("CombatSettings", ct, ui, "OnSettings");
        ui.EmojiButton = HudButton("CombatEmoji", ct, ui, "ToggleEmojiTab").gameObject;
        ui.emojiCtrl = Kit.Ui<EmojiController>("EmojiPanel", ct);
        ui.emojiCtrl.togglingParent = Kit.Ui("EmojiTab", ui.emojiCtrl.transform);
        ui.emojiCtrl.itemParent = ui.emojiCtrl.togglingParent.transform;
        // The emoji tab starts hidden, and its items go under that same object.
        ui.emojiCtrl.togglingParent.SetActive(false);
        ui.emojiCtrl.template = EmojiTemplate();
        Chat(ct);
        ui.rewardCurrency = ResourceBox("RewardCurrency", ct, ItemType.SecondaryCurrency);
        ui.rewardCurrency.listenForGlobalEvents = false; // the coins of this fight, not the balance
        ui.user1 = Kit.Ui<UICombatUser>("User1", ct);
        ui.user2 = Kit.Ui<UICombatUser>("User2", ct);
        var bet = ui.pvpBetting = Kit.Ui<UICombatPvpBetting>("Betting", ct);
        // These three buttons get no target or method here.
        bet.increaseButton = HudButton("increaseButton", bet.transform, null, null);
        bet.decreaseButton = HudButton("decreaseButton", bet.transform, null, null);
        bet.lockInButton = HudButton("lockInButton", bet.transform, null, null);
        var bar = Kit.Template("StatusBar", typeof(RectTransform), typeof(Button), typeof(UICombatStatusBar), typeof(ItemName));
        // The assignment inside the call stores the status bar component in ui.statusBar, and the
        // bar's click is wired to its OnClick.
        Kit.Wire(bar, ui.statusBar = bar.GetComponent<UICombatStatusBar>(), "OnClick");
        var text = Kit.Template("DamageText", typeof(RectTransform), typeof(DamageText));
        SceneFiller.Fill(text);
        ui.statusBar.DamageTextPrefab = text;
        var fade = ui.statusBar.fadeoutObj = Kit.Ui<CanvasGroup>("Visuals", bar.transform);
        // Builds the status bar's normalDesign and bossDesign fields, both under the Visuals fade
        // group.
        foreach (var d in new[] { "normalDesign", "bossDesign" })
        {
            // the experience bar sits in its own box, which the status bar hides for opponents
            var design = Kit.Ui<CombatStatusBarDesign>(d, fade.transform);
            design.XpFillbar = Kit.Ui<Image>("XpFillbar", Kit.Ui("Xp", design.transform).transform);
            Kit.Set(ui.statusBar, d, design);
        }
        // Fill runs last on the status bar template, after the hand-built parts.
        SceneFiller.Fill(bar);
    }

    /// <summary>The creature creator: the manager with its preview creature and the creator UI.</summary>
    public static void CreatorScene()
    {
        Kit.SceneInput();
        // A camera tagged MainCamera, with no GameCamera, unlike the combat and preview scenes.
        Kit.Obj("CreatorCamera", null, typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
        var manager = Kit.Add<CreatorManager>("CreatorManager");
        manager.creature = Kit.Add<CreatureController>("Creature", manager.transform);
        var canvas = Kit.Canvas("UICreator");
        var ui = canvas.AddComponent<UICreator>();
        ui.input = Kit.Input("NameInput", canvas.transform);
        // Create goes to the manager and Home to the UI.
        Kit.Button("Create", canvas.transform, manager, "Create", "Create");
        Kit.Button("Home", canvas.transform, ui, "ReturnHome", "Home");
    }

    /// <summary>The effects preview: the launcher and its playing field (a test bench scene of the game).</summary>
    public static void VfxPreviewScene()
    {
        Kit.SceneInput();
        var camGo = Kit.Obj("GameCamera", null, typeof(Camera), typeof(AudioListener));
        camGo.tag = "MainCamera";
        var gameCamera = camGo.AddComponent<GameCamera>();
        gameCamera.camera = camGo.GetComponent<Camera>();
        var field = Kit.Add<ZeeVfxPlayingField>("ZeeVfxPlayingField");
        field.cam = gameCamera.camera;
        field.cameraGame = gameCamera;
        field.light = Kit.Obj("Light", field.transform, typeof(Light)).GetComponent<Light>();
        var tiles = Kit.Add<WorldTileManager>("WorldTileManager", field.transform);
        tiles.TileReferences = new System.Collections.Generic.List<WorldTileManager.WorldTileReference>();
        foreach (var entry in Assets.Pooling.Objects)
            if (entry.genericId.StartsWith("tile_"))
                tiles.TileReferences.Add(new WorldTileManager.WorldTileReference { tileId = entry.genericId.Substring(5), poolingId = entry.genericId });
        field.mngr = tiles;
        // The LocalizationManager that LoadingScene puts under GameManager; this scene makes none
        // of its own.
        field.locale = LocalizationManager.Instance;
        var creature = Kit.Template("CombatCreature", typeof(BoxCollider), typeof(CombatCreatureController));
        SceneFiller.Fill(creature);
        field.CombatCreaturePrefab = creature.GetComponent<CombatCreatureController>();
        // field.tiles takes the WorldTile of each "tile_" prefab, in the same order as the
        // references above.
        field.tiles = new System.Collections.Generic.List<WorldTile>();
        foreach (var entry in Assets.Pooling.Objects)
            if (entry.genericId.StartsWith("tile_")) field.tiles.Add(entry.Prefab.GetComponent<WorldTile>());
        var canvas = Kit.Canvas("ZeeVfxLauncher");
        var launcher = canvas.AddComponent<ZeeVfxLauncher>();
        var ct = canvas.transform;
        foreach (var b in new[] { "Run", "Basic", "SwitchToLeft", "SwitchToRight", "ChangeEnvironmentBack", "ChangeEnvironmentForward", "AgienstBoss", "StopAll", "OnStopRecord" })
            Kit.Button(b, ct, launcher, b, b);
        launcher.lowHpAbilityButton = HudButton("LowHpAbility", ct, launcher, "LowHpAbility");
        foreach (var name in new[] { "friendlySizeDd", "enemySizeDd" })
        {
            var dd = Kit.Ui<TMPro.TMP_Dropdown>(name, ct);
            foreach (var n in new[] { "1", "2", "3" }) dd.options.Add(new TMPro.TMP_Dropdown.OptionData(n));
            // SetValueWithoutNotify(2) selects the third option, "3", without raising
            // onValueChanged; later changes call OnTeamAmountValueChanged, which is not given the
            // new value.
            dd.SetValueWithoutNotify(2);
            dd.onValueChanged.AddListener(v => launcher.OnTeamAmountValueChanged());
            // Stored in the launcher field that has the dropdown's name.
            Kit.Set(launcher, name, dd);
        }
    }
}

/// <summary>Names a listed item after what it shows, so the console can click one of them: a dungeon level
/// "Level2", a combat status bar "Ally1"/"Enemy1" (the target).</summary>
public class ItemName : MonoBehaviour
{
    /// <summary>
    /// Runs every frame, so the name follows what is shown: a title "2." becomes "Level2", and a
    /// TeamA bar with StatusBarIndex 0 becomes "Ally1", while any other team gives "Enemy". A bar
    /// whose GameData is still null keeps its name.
    /// </summary>
    void Update()
    {
        var level = GetComponent<DungeonSelectLevelItem>();
        var bar = GetComponent<UICombatStatusBar>();
        if (level != null) name = "Level" + level.title.text.TrimEnd('.');
        else if (bar.GameData != null) name = (bar.GameData.Team == TeamType.TeamA ? "Ally" : "Enemy") + (bar.CreatureController.StatusBarIndex + 1);
    }
}

/// <summary>Stands for the chest's "Open" animation clip: its event shows the rewards 1 s after the Open trigger.</summary>
public class ChestClip : MonoBehaviour
{
    /// <summary>
    /// -1 waits for the Open trigger, a positive value is the time to show the rewards, and 0 means
    /// done.
    /// </summary>
    float _at = -1f;

    void Update()
    {
        // An Open trigger seen at time 5 sets the time to 6; at 6 OnShowReward runs once and the
        // value becomes 0, so neither check passes again.
        if (_at < 0f && GetComponent<ChestController>().animator.triggerLog.Contains("Open")) _at = Time.time + 1f;
        if (_at > 0f && Time.time >= _at)
        {
            _at = 0f;
            GetComponent<ChestAnimatorEvents>().OnShowReward();
        }
    }
}
