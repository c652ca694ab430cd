// The start: the Main scene (the lobby): camera, ground, cart, portals, the navigation controller and the HUD.
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using PathCreation.Examples;

public static partial class Scenes
{
    public static void MainScene()
    {
        var hook = Kit.Add<SceneHook>("SceneSetup");
        Kit.SceneInput();

        // ---- world ----
        var rig = Kit.Obj("CameraRig");
        var cameraController = rig.AddComponent<MainViewCameraController>();
        var camGo = Kit.Obj("MainCamera", rig.transform, typeof(Camera), typeof(AudioListener));
        camGo.tag = "MainCamera";
        camGo.transform.localPosition = new Vector3(0f, 12f, -12f);
        camGo.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
        var cam = camGo.GetComponent<Camera>();
        Kit.Set(cameraController, "audioListener", camGo.GetComponent<AudioListener>());

        var dungeonCam = Kit.Obj("DungeonCamera", null, typeof(Camera));
        dungeonCam.GetComponent<Camera>().enabled = false;

        var ground = Kit.Obj("Ground", null, typeof(BoxCollider), typeof(WorldClick));
        var box = ground.GetComponent<BoxCollider>();
        box.size = new Vector3(200f, 1f, 200f);
        // pivot 5 units ahead of the spawn point: `click Ground` walks the avatar there
        ground.transform.position = new Vector3(0f, 0f, 5f);
        box.center = new Vector3(0f, -0.5f, -5f);

        // HoveringController requires the NavigationController: one is added with it
        var nav = Kit.Obj("NavigationController", null, typeof(HoveringController)).GetComponent<NavigationController>();
        nav.cameraController = cameraController;
        nav.cam = cam;
        // set by the game when the player's avatar spawns (SelectActiveZee)
        hook.onAwake += () => { Kit.Set(nav, "CreatureController", null); Kit.Set(nav, "Agent", null); };

        // within interaction range (5) of the ground pivot
        var cart = Kit.Obj("Cart", null, typeof(BoxCollider), typeof(WorldClick)).AddComponent<Cart>();
        cart.transform.position = new Vector3(3f, 0f, 7f);
        cart.creaturePosition = Kit.Obj("Seat", cart.transform).transform;
        var path = Kit.Add<PathFollower>("CartPath");
        Kit.Set(cart, "pathFollower", path);

        var dungeonPortal = Portal("DungeonPortal", "dungeon", new Vector3(6f, 0f, 8f));
        Portal("MultiplayerPortal", "multiplayer", new Vector3(-6f, 0f, 8f));
        Thing<ArcadeMachine>("ArcadeMachine", new Vector3(-3f, 0f, 2f), false);

        // walk-on objects: `click NAME` walks the avatar onto the trigger, standing still there activates it
        var plate = Thing<PortalPlate>("PortalPlate", new Vector3(6f, 0f, 3f), true);
        plate.portalTarget = "multiplayer";
        plate.visual = Kit.Obj("Visual", plate.transform);
        var teleportA = Thing<Teleport>("TeleportA", new Vector3(-6f, 0f, 0f), true);
        var teleportB = Thing<Teleport>("TeleportB", new Vector3(-6f, 0f, -8f), true);
        teleportA.otherSide = teleportB;
        teleportB.otherSide = teleportA;
        teleportA.spawnPoint = teleportA.gameObject;
        teleportB.spawnPoint = teleportB.gameObject;
        var pipe = Thing<Pipe>("Pipe", new Vector3(6f, 0f, -4f), true);
        pipe.points = pipe.gameObject.AddComponent<LineRenderer>();
        pipe.points.positionCount = 3;
        pipe.points.SetPositions(new[] { Vector3.zero, new Vector3(0f, 3f, -3f), new Vector3(0f, 0f, -6f) });
        Thing<GateOpener>("GateOpener", new Vector3(0f, 0f, -6f), true).Gate = Kit.Obj("Gate", null, typeof(Animator)).GetComponent<Animator>();

        var mm = Kit.Add<MainManager>("MainManager");
        mm.cartObj = cart;
        mm.pathFollower = path;
        mm.MainCamera = cam;
        mm.DungeonCamera = dungeonCam.GetComponent<Camera>();
        mm.DungeonView = Kit.Obj("DungeonView");
        mm.DungeonView.SetActive(false);
        mm.ObjectsToDisableOnLowQuality = new[] { Kit.Obj("Foliage"), Kit.Obj("WaterEffects") };
        Kit.Obj("LobbyAmbience", null, typeof(AudioSource), typeof(AudioAmbienceEvent)).GetComponent<AudioAmbienceEvent>().Data = Assets.Database.audioDatabase.DesertAmbiance;
        mm.navigationManager = nav;
        mm.dungeonsPortal = dungeonPortal;
        mm.dungeonPositions = new[] { Kit.Obj("DungeonPosition1").transform, Kit.Obj("DungeonPosition2").transform, Kit.Obj("DungeonPosition3").transform };

        // ---- HUD ----
        var canvas = Kit.Canvas("UIMain");
        var ui = canvas.AddComponent<UIMain>();
        var ct = canvas.transform;
        ui.Content = Kit.Ui("Content", ct);
        ui.username = Kit.Text("username", ct);
        Kit.Ui<WorldReadout>("World", ct).text = Kit.Text("avatars", ct);
        ui.ZeeCoins = ResourceBox("ZeeCoins", ct, ItemType.PrimaryCurrency);
        ui.Gold = ResourceBox("Gold", ct, ItemType.SecondaryCurrency);
        ui.TemporaryCurrency = ResourceBox("TemporaryCurrency", ct, ItemType.TemporaryCurrency);
        ui.Tears = ResourceBox("Tears", ct, ItemType.Energy);

        ui.team = Kit.Ui<UITeam>("Team", ct);
        ui.team.itemParent = Kit.Ui("TeamItems", ui.team.transform).transform;
        // a card "Team/N": a click opens the creature's info
        ui.team.itemTemplate = Kit.Template("TeamCard", typeof(RectTransform), typeof(Button)).AddComponent<UICharacterSelect>();
        Kit.Wire(ui.team.itemTemplate.gameObject, ui.team.itemTemplate, "OnSelect");
        SceneFiller.Fill(ui.team.itemTemplate.gameObject);

        var chat = Kit.Ui("Chat", ct, typeof(Canvas));
        ui.Chat = chat.AddComponent<WorldChatController>();
        ui.Chat.Parent = Kit.Ui("ChatRooms", chat.transform).transform;
        // a balloon over an avatar: "header" (name) and one reused "bubble" (the last line) under its first child
        var balloon = Kit.Template("WorldChatRoom", typeof(RectTransform)).AddComponent<WorldChatRoomItem>();
        var content = Kit.Ui("Content", balloon.transform).transform;
        balloon.header = Kit.Text("header", content);
        balloon.TemplateItem = Kit.Ui<WorldChatroomChatItem>("Bubble", content);
        balloon.TemplateItem.chatText = Kit.Text("bubble", balloon.TemplateItem.transform);
        balloon.TemplateItem.gameObject.SetActive(false);
        SceneFiller.Fill(balloon.gameObject);
        ui.Chat.roomItemPrefab = balloon;

        ui.ChatInputContainer = Chat(ct);

        ui.inventory = HudButton("Inventory", ct, ui, "OpenItemInventoryWindow");
        ui.worldButton = HudButton("World", ct, null, null);
        HudButton("Collection", ct, ui, "OpenCollectionWindow");
        HudButton("Settings", ct, ui, "OpenSettingsWindow");
        HudButton("Profile", ct, ui, "OpenProfileView");
        // its badge "!" shows while a daily quest can be claimed
        var quests = HudButton("DailyTasks", ct, ui, "DailyTasks").gameObject.AddComponent<NotificationTarget>();
        quests.Id = "DailyQuest";
        Kit.Set(quests, "badge", Kit.Text("Badge", quests.transform, "!").gameObject);
        HudButton("Leaderboard", ct, ui, "OnLeaderboardPressed");
        HudButton("Teams", ct, ui.team.gameObject.AddComponent<TeamsButton>(), "Open");
        HudButton("Emoji", ct, ui, "ToggleEmojiTab").buttonId = "MainUI/Emoji";
        ui.emojiCtrl = Kit.Ui<EmojiController>("EmojiPanel", ct);
        ui.emojiCtrl.togglingParent = Kit.Ui("EmojiTab", ui.emojiCtrl.transform);
        ui.emojiCtrl.itemParent = ui.emojiCtrl.togglingParent.transform;
        ui.emojiCtrl.togglingParent.SetActive(false);
        ui.emojiCtrl.template = EmojiTemplate();

        // the HUD (with the filler's blanks) on the top and bottom edges: the avatar stands at the screen centre, where
        // world clicks must reach the world
        hook.onAwake += () =>
        {
            for (int i = 0; i < ct.childCount; i++)
                ((RectTransform)ct.GetChild(i)).anchoredPosition = new Vector2(-880f + 160f * (i / 2 % 12), i % 2 == 0 ? 480f : -480f);
        };
    }

    /// <summary>An emoji button "Emoji/ID" (the button on the item's root).</summary>
    static UIEmojiItem EmojiTemplate()
    {
        var emoji = Kit.Template("Emoji", typeof(RectTransform), typeof(Image)).AddComponent<UIEmojiItem>();
        emoji.button = emoji.gameObject.AddComponent<UIButton>();
        SceneFiller.Fill(emoji.gameObject);
        return emoji;
    }

    /// <summary>The chat line ("ChatInput", "ChatSend") and the chat panel, at the bottom left.</summary>
    static UIChatInputItem Chat(Transform parent)
    {
        var input = Kit.Ui<UIChatInputItem>("ChatInputContainer", parent);
        input.Content = Kit.Ui("Content", input.transform);
        Kit.Set(input, "_inputField", Kit.Input("ChatInput", input.Content.transform));
        Kit.Button("ChatSend", input.Content.transform, input, "OnEnterPressedUI", "Send");
        ((RectTransform)input.transform).anchoredPosition = new Vector2(-700f, -480f);
        ((RectTransform)ChatPanel(parent).transform).anchoredPosition = new Vector2(-700f, -300f);
        return input;
    }

    /// <summary>The chat panel: message rows "ChatItem N" (a click translates), player rows "ChatPlayer N" with a
    /// viewButton, the tab buttons ChatMessagesTab / ChatPlayersTab and ChatResize.</summary>
    static UIChatroom ChatPanel(Transform parent)
    {
        var room = Kit.Ui<UIChatroom>("Chatroom", parent);
        room.chatListVisual = Kit.Ui("Messages", room.transform);
        room.chatAdapter = Kit.Ui<ChatListAdapter>("ChatList", room.chatListVisual.transform);
        var row = Kit.Template("ChatItem", typeof(RectTransform)).AddComponent<ChatItem>();
        // a click on the line's text reaches the game's input, where TMP_LinkOpener looks for a link under the pointer
        row.content = Kit.Text("content", row.transform);
        row.content.gameObject.AddComponent<TMP_LinkOpener>();
        row.content.gameObject.AddComponent<WorldClick>();
        SceneFiller.Fill(row.gameObject);
        room.chatAdapter.Parameters.ItemPrefab = (RectTransform)row.transform;
        room.chatPlayersParent = Kit.Ui<ChatPlayersAdapter>("ChatPlayers", room.transform);
        var player = Kit.Template("ChatPlayer", typeof(RectTransform)).AddComponent<ChatPlayerItemReferences>();
        SceneFiller.Fill(player.gameObject);
        Kit.Wire(player.viewButton.gameObject, player, "OnView");
        room.chatPlayersParent.Parameters.ItemPrefab = (RectTransform)player.transform;
        Kit.Button("ChatMessagesTab", room.transform, room, "OnToggleChat", "Messages");
        Kit.Button("ChatPlayersTab", room.transform, room, "OnTogglePlayers", "Players");
        room.ChatResizeBackground = Kit.Button("ChatResize", room.transform, room, "ToggleChatFromUI").GetComponent<Image>();
        return room;
    }

    static Portal Portal(string name, string target, Vector3 position)
    {
        var go = Kit.Obj(name, null, typeof(BoxCollider), typeof(WorldClick));
        go.transform.position = position;
        go.GetComponent<BoxCollider>().size = new Vector3(3f, 4f, 1f);
        var portal = go.AddComponent<Portal>();
        portal.portalTarget = target;
        portal.PointLightPortal = Kit.Obj("PointLight", go.transform, typeof(Light)).GetComponent<Light>();
        return portal;
    }

    /// <summary>A clickable world object; a trigger plate (0.2 high) on the walk-on layer when walkOn.</summary>
    static T Thing<T>(string name, Vector3 position, bool walkOn) where T : Component
    {
        var go = Kit.Obj(name, null, typeof(BoxCollider), typeof(WorldClick));
        go.transform.position = position;
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = walkOn;
        if (walkOn) { box.size = new Vector3(2f, 0.2f, 2f); go.layer = GameHost.WalkOnLayer; }
        return go.AddComponent<T>();
    }

    static UIResourceBox ResourceBox(string name, Transform parent, ItemType type)
    {
        var b = Kit.Ui<UIResourceBox>(name, parent);
        b.Current = type;
        b.listenForGlobalEvents = true;
        b.icon = Kit.Ui<Image>("icon", b.transform);
        b.fillbarBg = Kit.Ui<Image>("fillbarBg", b.transform);
        b.ValueAmount = Kit.Text(name + "Amount", b.transform);
        return b;
    }

    static UIButton HudButton(string name, Transform parent, Component target, string method)
    {
        var go = Kit.Ui(name, parent, typeof(Image));
        var b = go.AddComponent<UIButton>();
        b.buttonId = "MainUI/" + name;
        Kit.Text("Label", go.transform, name);
        if (target != null) Kit.Wire(go, target, method);
        return b;
    }

    /// <summary>The lobby avatar prefab: agent on the root, the filler adds the movement behaviour child.</summary>
    static WorldCreatureController WorldCreaturePrefab()
    {
        var tpl = Kit.Template("WorldCreature", typeof(NavMeshAgent), typeof(CapsuleCollider), typeof(Rigidbody), typeof(WorldCreatureController));
        tpl.GetComponent<Rigidbody>().isKinematic = true;
        SceneFiller.Fill(tpl);
        // what affects the avatar (cart, touched object) is set at run time: none in the prefab
        var c = tpl.GetComponent<WorldCreatureController>();
        foreach (var field in new[] { "affectedBy", "_object", "_ignore" }) Kit.Set(c, field, null);
        return c;
    }
}

/// <summary>The start's window on the 3D world (no renderer): a text line with each lobby avatar's name, position and
/// cart seat, and the cursor icon, for `screen`.</summary>
public class WorldReadout : MonoBehaviour
{
    public TMPro.TMP_Text text;

    void Update()
    {
        var tex = Cursor.currentTexture;
        var icon = tex == null ? null : Database.Sprites.cursorTextures.Items.Find(x => x.texture == tex || x.alternative == tex);
        var line = "cursor " + (icon == null ? "system" : icon.id + (icon.texture == tex ? "" : " (out of range)"));
        foreach (var user in GameManager.LobbyRoomManager.UserReferences.Values)
        {
            var c = user.controller;
            if (c == null) continue;
            var p = c.transform.position;
            line += string.Format(System.Globalization.CultureInfo.InvariantCulture, " | {0} ({1:0.0}, {2:0.0}, {3:0.0}){4}",
                user.schema.username, p.x, p.y, p.z, c.AffectedBy is Cart ? " in cart" : "");
        }
        text.text = line;
    }
}
