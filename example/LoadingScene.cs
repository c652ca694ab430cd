// The start: the Loading scene (the first scene). Its persistent objects (GameManager, AudioManager, DatabaseInstance,
// pool, InputHandler, UICommon with the popups, IntroVideo, Fader) live on through the later scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the Loading scene in a fixed order: UICommon, then GameManager with its managers as
    /// children of its transform, then the audio, database and pool objects, the UILoading canvas,
    /// the photo studio, the intro video and the fader. Some steps read a field that an earlier
    /// step stored, so the order matters.
    /// </summary>
    public static void LoadingScene()
    {
        // Every scene builder shown starts with this call, before any object is made.
        Kit.SceneInput();
        // made first: GameManager.Awake writes the version text through UICommon.Instance
        UICommon();

        // ---- GameManager and its managers ----
        var gm = Kit.Add<GameManager>("GameManager");
        // Parent transform for the managers below, so each one sits as a child of the GameManager
        // object.
        var t = gm.transform;
        gm.connectionProfile = Assets.Profile;
        Kit.Set(gm, "localization", Kit.Add<LocalizationManager>("LocalizationManager", t));
        // Reads gm.localization, which the Kit.Set just above fills; swapping the two steps would
        // read the field before it is set.
        Kit.Set(gm.localization, "defaultLanguageFile", Assets.DefaultLanguage);
        Kit.Set(gm, "notificationRegistry", Kit.Add<NotificationRegistry>("NotificationRegistry", t));
        Kit.Set(gm, "sceneLoading", Kit.Add<SceneLoadingManager>("SceneLoadingManager", t));
        // The connection manager gets its three instances as its own children, and it is stored in
        // gm only after they are set.
        var connection = Kit.Add<ConnectionManager>("ConnectionManager", t);
        Kit.Set(connection, "Zeeverse", Kit.Add<ZeeverseInstance>("ZeeverseInstance", connection.transform));
        Kit.Set(connection, "Battle", Kit.Add<BattleInstance>("BattleInstance", connection.transform));
        Kit.Set(connection, "Lobby", Kit.Add<LobbyInstance>("LobbyInstance", connection.transform));
        Kit.Set(gm, "connectionManager", connection);
        var lobby = Kit.Add<LobbyRoomManager>("LobbyRoomManager", t);
        lobby.ControllerPrefab = WorldCreaturePrefab();
        Kit.Set(gm, "lobbyRoomManager", lobby);
        Kit.Set(gm, "dailyQuestsManager", Kit.Add<DailyQuestsManager>("DailyQuestsManager", t));
        Kit.Set(gm, "deviceOrientation", Kit.Add<DeviceOrientation>("DeviceOrientation", t));
        Kit.Set(gm, "objectTargetRegistry", Kit.Add<ObjectTargetRegistry>("ObjectTargetRegistry", t));

        var audio = Kit.Add<AudioManager>("AudioManager");
        audio._database = Assets.Database.audioDatabase;
        // Kit.Template makes an object with an AudioSource and an AudioEvent; the AudioManager
        // keeps that AudioEvent component as its template.
        audio.audioEventTemplate = Kit.Template("AudioEvent", typeof(AudioSource), typeof(AudioEvent)).GetComponent<AudioEvent>();

        // Holds the same Assets.Database that the FileManager of the loading canvas gets below.
        Kit.Add<DatabaseInstance>("DatabaseInstance").data = Assets.Database;
        // The pool reads Assets.Pooling, the same list whose "tile_" entries the Combat and
        // VfxPreview scenes turn into tile references.
        Kit.Add<GameElementPool>("GameElementPool")._database = Assets.Pooling;

        // ---- UILoading ----
        var canvas = Kit.Canvas("UILoading");
        var ui = canvas.AddComponent<UILoading>();
        var files = Kit.Add<FileManager>("FileManager", canvas.transform);
        files.database = Assets.Database;
        ui.fileManager = files;
        ui.loadingText = Kit.Text("loadingText", canvas.transform);
        ui.loadingProgress = Kit.Ui<Slider>("loadingProgress", canvas.transform);
        // The login panel is built inside the loading canvas, and UILoading reaches it through
        // ZeeverLogin.
        ui.ZeeverLogin = LoginPanel(canvas.transform);

        var servers = Kit.Ui("serverSelection", canvas.transform);
        // The last argument is the string passed to OnTryToConnect: Stage gives "0", Localhost
        // "1", Prod "2" and CustomServer "3".
        Kit.Button("Stage", servers.transform, ui, "OnTryToConnect", "Stage", "0");
        Kit.Button("Localhost", servers.transform, ui, "OnTryToConnect", "Localhost", "1");
        Kit.Button("Prod", servers.transform, ui, "OnTryToConnect", "Prod", "2");
        // This button gets no label of its own; the customServer text made next, reading "Custom
        // Server", serves as its label.
        var custom = Kit.Button("CustomServer", servers.transform, ui, "OnTryToConnect", null, "3");
        ui.customServer = Kit.Text("customServer", custom.transform, "Custom Server");
        // The server list starts hidden; UILoading keeps it in serverSelection.
        servers.SetActive(false);
        ui.serverSelection = servers;

        var studio = Kit.Add<PhotoStudio>("PhotoStudio");
        // The stage creature is made inactive before it is stored, so its scripts get no Update
        // calls in the loading scene.
        var stage = Kit.Add<CreatureController>("Stage", studio.transform);
        stage.gameObject.SetActive(false);
        Kit.Set(studio, "stage", stage);

        // ---- intro video and the fade cover ----
        var intro = Kit.Add<IntroVideo>("IntroVideo");
        // The video's view object starts inactive, like the studio stage above.
        var introView = Kit.Ui("view", intro.transform);
        introView.SetActive(false);
        Kit.Set(intro, "view", introView);

        var fader = Kit.Canvas("Fader", 100).AddComponent<Fader>();
        // The cover carries the CanvasGroup the fader drives and an Image; Blackout is a second
        // Image inside it.
        var cover = Kit.Ui("Cover", fader.transform, typeof(CanvasGroup), typeof(Image));
        Kit.Set(fader, "canvasGroup", cover.GetComponent<CanvasGroup>());
        var blackout = Kit.Ui("Blackout", cover.transform, typeof(Image));
        Kit.Set(fader, "blackout", blackout);
        // Alpha 0 and an inactive cover mean the scene starts with nothing covering the screen.
        cover.GetComponent<CanvasGroup>().alpha = 0f;
        cover.SetActive(false);
    }

    /// <summary>The login and sign-up panel: both tabs under one Content panel; the console names are the script's field names.</summary>
    static ZeeverseLogin LoginPanel(Transform parent)
    {
        var go = Kit.Ui("ZeeverseLogin", parent);
        var login = go.AddComponent<ZeeverseLogin>();
        login.activeColor = Color.white;
        login.pasiveColor = Color.gray;
        var content = Kit.Ui("Content", go.transform);
        login.Content = content;

        // Each tab button gets a child text named Label; that text, not the button, is what
        // loginText and registerText hold.
        login.loginText = Kit.Text("Label", Kit.Button("LoginTabButton", content.transform, login, "OnPressedLoginTab").transform, "Log in");
        login.registerText = Kit.Text("Label", Kit.Button("RegisterTabButton", content.transform, login, "OnPressedRegisterTab").transform, "Sign up");

        // Both tabs carry a CanvasGroup and sit under Content beside the tab buttons.
        var tab = Kit.Ui("LoginTab", content.transform, typeof(CanvasGroup)).transform;
        login.LoginTab = tab.gameObject;
        login.Email = Kit.Input("Email", tab);
        login.errorEmail = Kit.Text("errorEmail", tab);
        login.Password = Kit.Input("Password", tab, true);
        login.errorPassword = Kit.Text("errorPassword", tab);
        login.eyeGraphics = Kit.Button("Eye", tab, login, "OnToggleEye").GetComponent<Image>();
        // Made with no target or method, so the button calls nothing by itself; the Kit.Wire below
        // connects it to UICheckbox.Toggle.
        var remember = Kit.Button("RememberMe", tab, null, null, "Remember me");
        login.RememberMe = remember.gameObject.AddComponent<UICheckbox>();
        Kit.Wire(remember.gameObject, login.RememberMe, "Toggle");
        login.RememberMe.CheckedParent = Kit.Ui("Checked", remember.transform);
        login.recoverPassword = Kit.Text("recoverPassword", tab);
        login.errorGlobal = Kit.Text("errorGlobal", tab);
        login.LoginButton = Kit.Button("LoginButton", tab, login, "OnLogin", "Log in").gameObject;
        // The waiting indicator starts hidden on the login tab; RegisterWait does the same on the
        // sign-up tab.
        login.Wait = Kit.Ui("Wait", tab);
        login.Wait.SetActive(false);

        // The tab variable is reused for the sign-up tab from here on.
        tab = Kit.Ui("RegisterTab", content.transform, typeof(CanvasGroup)).transform;
        login.RegisterTab = tab.gameObject;
        login.registerUsername = Kit.Input("registerUsername", tab);
        login.registerErrorUsername = Kit.Text("registerErrorUsername", tab);
        login.registerEmail = Kit.Input("registerEmail", tab);
        login.registerErrorEmail = Kit.Text("registerErrorEmail", tab);
        login.registerPassword = Kit.Input("registerPassword", tab, true);
        login.registerErrorPassword = Kit.Text("registerErrorPassword", tab);
        login.registerRepeatPassword = Kit.Input("registerRepeatPassword", tab, true);
        login.registerRepeatErrorPassword = Kit.Text("registerRepeatErrorPassword", tab);
        login.registerErrorGlobal = Kit.Text("registerErrorGlobal", tab);
        login.RegisterButton = Kit.Button("RegisterButton", tab, login, "OnRegister", "Sign up").gameObject;
        login.RegisterWait = Kit.Ui("RegisterWait", tab);
        login.RegisterWait.SetActive(false);
        // Hiding the sign-up tab leaves the login tab as the one shown first.
        tab.gameObject.SetActive(false);
        return login;
    }

    // ------------------------------------------------------------------ UICommon and the popups

    static void UICommon()
    {
        // Everything here hangs under one canvas and is handed to UICommon through Kit.Set under
        // field names that match the child names.
        var canvas = Kit.Canvas("UICommon", 10);
        var common = canvas.AddComponent<UICommon>();
        var ct = canvas.transform;

        var messages = Kit.Ui<SystemMessages>("SystemMessages", ct);
        messages.messagesParent = Kit.Ui("messagesParent", messages.transform).transform;
        // The toast is a parentless template: MakeTemplate comes before its components are added
        // and Fill after, the order ViewTemplate and the language button also follow, so the
        // SystemMessage component is present when Fill runs.
        var toast = Kit.Ui("SystemMessage", null, typeof(CanvasGroup));
        SceneFiller.MakeTemplate(toast);
        // cG is set by hand to the root CanvasGroup before Fill runs.
        toast.AddComponent<SystemMessage>().cG = toast.GetComponent<CanvasGroup>();
        SceneFiller.Fill(toast);
        messages.SystemMessagePrefab = toast;
        Kit.Set(common, "SystemMessages", messages);

        var popups = Kit.Ui<Popups>("Popups", ct);
        Kit.Set(common, "Popups", popups);
        // One child per concrete PopupController subclass, in name order, each with the view
        // template ViewTypeOf picks; a controller named ControllerSettings, for instance, gets a
        // ViewSettings template.
        foreach (var controllerType in ControllerTypes())
        {
            var controller = (PopupController)Kit.Ui(controllerType.Name, popups.transform).AddComponent(controllerType);
            controller.ViewPrefab = ViewTemplate(ViewTypeOf(controllerType));
        }

        var tooltips = Kit.Ui("TooltipParent", ct);
        Kit.Set(common, "TooltipParent", tooltips.transform);
        // Every concrete UITooltip type gets one inactive instance; unlike ControllerTypes, this
        // filter does not exclude the base type, so UITooltip itself is included if it is not
        // abstract.
        foreach (var tooltipType in typeof(UITooltip).Assembly.GetTypes().Where(x => typeof(UITooltip).IsAssignableFrom(x) && !x.IsAbstract))
            Kit.Ui(tooltipType.Name, tooltips.transform).AddComponent(tooltipType).gameObject.SetActive(false);
        // The tooltip close button calls CloseLastTooltip on UICommon and starts hidden.
        var close = Kit.Ui<UIButton>("TooltipCloseButton", ct);
        Kit.Wire(close.gameObject, common, "CloseLastTooltip");
        close.gameObject.SetActive(false);
        Kit.Set(common, "TooltipCloseButton", close);

        var version = Kit.Text("VersionText", ct);
        ((RectTransform)version.transform).anchoredPosition = new Vector2(860f, -500f); // a corner, clear of the lobby's centre
        Kit.Set(common, "VersionText", version);
        var disconnect = Kit.Ui<UIDisconnectContainer>("DisconnectContainer", ct);
        Kit.Set(common, "DisconnectContainer", disconnect);
    }

    static IEnumerable<Type> ControllerTypes()
    {
        // Sorting by name gives the controllers a fixed order as children, since GetTypes returns
        // types in no guaranteed order.
        return typeof(PopupController).Assembly.GetTypes()
            .Where(x => typeof(PopupController).IsAssignableFrom(x) && x != typeof(PopupController) && !x.IsAbstract)
            .OrderBy(x => x.Name);
    }

    /// <summary>ControllerX uses ViewX (UIControllerX uses UIViewX); a controller without its own view uses the base view.</summary>
    static Type ViewTypeOf(Type controller)
    {
        // Replace changes every "Controller" in the name: UIControllerTeamInventory becomes
        // UIViewTeamInventory. Assembly.GetType needs the full name, so only view types outside
        // any namespace match; a miss returns null and falls back to PopupView.
        var name = controller.Name.Replace("Controller", "View");
        return typeof(PopupView).Assembly.GetType(name) ?? typeof(PopupView);
    }

    /// <summary>
    /// Editor-set On Click entries of the popup views: a field holding the button (filled by the scene filler) or a
    /// new button named after the method, and the view method it calls.
    /// </summary>
    static readonly Dictionary<string, string[]> ViewButtons = new Dictionary<string, string[]>
    {
        { "ViewPrivacyPolicy", new[] { "Accept=OnAccepted" } },
        { "ViewValidate", new[] { "Positive=OnPositive", "Negative=OnNegative", "closeButton=OnNegative" } },
        { "ViewGameDisabled", new[] { "Discord=OpenDiscord", "Twitter=OpenTwitter" } },
        { "ViewSessionExpired", new[] { "Ok=OnClickButton" } },
        { "ViewCharacterInfo", new[] { "leftBtn=OnLeft", "rightButton=OnRight", "LevelUp=OnLevelUp", "EvolveUp=OnEvolveUp", "Combat=OnButtonCombat", "SeeName=OnSeeNameClick", "AttributeToggler=UIToggleAllAttributes", "Back=Back" } },
        { "ViewCharacterInventory", new[] { "AssignButton=OnAssign", "ViewCreature=OnViewCreature", "Back=Back" } },
        { "UIViewTeamInventory", new[] { "NewTeam=CreateNewTeam", "Back=Back" } },
        { "ViewCreaturePicker", new[] { "Back=Back" } },
        { "ViewCombatResult", new[] { "returnButton=OpenMain", "NextDungeon=OnPlayNext" } },
        { "ViewDungeonSelect", new[] { "playButton=OnPlay", "SwitchLeft=OnSwitchLeft", "SwitchRight=OnSwitchRight", "Back=Back" } },
        { "ViewItemInventory", new[] { "HatchEgg=OnHatchEgg", "Back=Back" } },
        { "ViewLeaderboard", new[] { "Info=OnInfoPressed", "Back=Back" } },
        { "ViewMultiplayer", new[] { "Play=PlayMultiplayer", "Back=Back" } },
        { "ViewProfile", new[] { "UsernameButton=OnUsernamePressed", "ToggleViews=OnToggleViews", "Withdraw=Withdraw", "worldAvatarToggle=ToggleWorldAvatarUsageState", "Back=Back" } },
        { "ViewWithdrawalInfo", new[] { "removeBtn=OnCancel", "Back=Back" } },
        { "ViewDailyTasks", new[] { "Back=Back" } },
        { "ViewSettings", new[] { "Logout=LogOut", "QuitGame=OnQuitGame", "changeUsernameButton=ChangeName", "Unstuck=Unstuck", "Back=Back" } },
        { "ViewUserProfile", new[] { "CombatButton=OnInviteToDuel", "ViewButton=OnViewCreature", "Back=Back" } },
    };

    /// <summary>A popup view prefab: root with Canvas + CanvasGroup, a Content child, the filler's blanks, and its buttons.</summary>
    static PopupView ViewTemplate(Type viewType)
    {
        // Every view starts the same way: a parentless template root, a Content child, its
        // CanvasGroup and a one-element _canvas array, before any type-specific parts.
        var root = Kit.Ui(viewType.Name, null, typeof(Canvas), typeof(CanvasGroup));
        SceneFiller.MakeTemplate(root);
        var view = (PopupView)root.AddComponent(viewType);
        var content = Kit.Ui("Content", root.transform);
        Kit.Set(view, "_content", content);
        Kit.Set(view, "_canvasGroup", root.GetComponent<CanvasGroup>());
        Kit.Set(view, "_canvas", new[] { root.GetComponent<Canvas>() });

        if (viewType == typeof(ViewValidate))
        {
            var v = (ViewValidate)view;
            // Positive and Negative are made under the root with these names so that, if the view
            // has no field of that name, the button loop below finds them with Transform.Find
            // instead of making new ones.
            v.positiveText = Kit.Text("Label", Kit.Button("Positive", root.transform).transform);
            v.negativeText = Kit.Text("Label", Kit.Button("Negative", root.transform).transform);
        }

        if (viewType == typeof(ViewDungeonSelect))
        {
            // a row of the level path: its last three children are two lines and a dot
            var row = Kit.Ui("horizontalItem", null, typeof(HorizontalLayoutGroup));
            // The three parts start inactive, and the row becomes a template only after they are
            // added.
            foreach (var part in new[] { "Line2", "Line1", "Dot" }) Kit.Ui(part, row.transform).SetActive(false);
            SceneFiller.MakeTemplate(row);
            ((ViewDungeonSelect)view).horizontalItemPrefab = row;
        }

        // SettingsParts has to run before Fill, as its own comment says; ProfileParts runs after
        // Fill, on the filled view.
        InventoryParts(view);
        SettingsParts(view);
        SceneFiller.Fill(root);
        ProfileParts(view);

        if (view is ViewCombatResult result) // the big reward shows its icon and count
            foreach (var part in new Component[] { result.BigRewardImage, result.BigRewardText }) part.transform.SetParent(result.BigRewardParent.transform, false);

        if (viewType == typeof(ViewDungeonSelect))
        {
            var v = (ViewDungeonSelect)view;
            // Runs after Fill because it reads Secondary, Tears and dungeonsPrefab; the level item
            // gets a Button, an ItemName that names it Level plus its title, and a wire to
            // OnSelect.
            v.Secondary.Current = ItemType.SecondaryCurrency;
            v.Tears.Current = ItemType.Energy;
            var level = v.dungeonsPrefab.gameObject;
            level.AddComponent<Button>();
            level.AddComponent<ItemName>();
            Kit.Wire(level, v.dungeonsPrefab, "OnSelect");
        }

        string[] buttons;
        // A view type with no entry gets no buttons, except the base PopupView, which gets a
        // single Back button.
        if (!ViewButtons.TryGetValue(viewType.Name, out buttons)) buttons = viewType == typeof(PopupView) ? new[] { "Back=Back" } : new string[0];
        foreach (var entry in buttons)
        {
            // parts[0] names the button and parts[1] the method; every entry holds exactly one
            // '='.
            var parts = entry.Split('=');
            GameObject target = null;
            // Lookup order is a field of the view holding a Component or GameObject, then a direct
            // child of the root with that name (Transform.Find with a plain name looks only at
            // direct children), then a new button labelled with the name. For "Ok=OnClickButton"
            // on ViewSessionExpired, with no Ok field or child, a button named and labelled Ok is
            // made.
            var field = FieldObject(view, parts[0]);
            if (field != null) target = field;
            else
            {
                var existing = root.transform.Find(parts[0]);
                target = existing != null ? existing.gameObject : Kit.Button(parts[0], root.transform, null, null, parts[0]).gameObject;
            }
            // A target with neither Button nor UIButton gets a Button, so every wired target has
            // something to click.
            if (target.GetComponent<Button>() == null && target.GetComponent<UIButton>() == null) target.AddComponent<Button>();
            // A missing method only logs a warning; the wire is still made.
            if (Kit.FindMethod(viewType, parts[1], false) == null) Debug.LogWarning("start: " + viewType.Name + " has no method " + parts[1]);
            Kit.Wire(target, view, parts[1]);
        }
        return view;
    }

    static GameObject FieldObject(object owner, string field)
    {
        try
        {
            // Returns the GameObject behind a field holding a Component or GameObject. It returns
            // null when the field is missing (Kit.Get throws MissingFieldException), is null,
            // holds a destroyed object (the != null uses Unity's equality) or holds any other
            // type.
            var value = Kit.Get<object>(owner, field);
            if (value is Component c && c != null) return c.gameObject;
            if (value is GameObject g && g != null) return g;
        }
        catch (MissingFieldException) { }
        return null;
    }
}
