using System;
using System.Collections.Generic;
using System.Linq;
using Colyseus;
using Newtonsoft.Json.Linq;
using StandInServer;
using UnityEngine;
using Xunit;
using Server = StandInServer.GameServer;

/// <summary>Dungeon select, combat and result jobs: the game as alice against the stand-in server's dungeon keeper
/// (or a raw client as bob in a duel).</summary>
public class CombatTests : EngineTest
{
    static readonly List<string> Errors = new List<string>();

    readonly int _botDelay = Server.BotDelayMs, _stageDelay = Server.StageDelayMs;

    public CombatTests()
    {
        // the server plays in real time, the engine runs up to 10 times faster
        Server.BotDelayMs = 1000;
        Server.StageDelayMs = 3000;
        Debug.Logged += OnLog;
    }

    public override void Dispose()
    {
        Debug.Logged -= OnLog;
        Server.BotDelayMs = _botDelay;
        Server.StageDelayMs = _stageDelay;
        base.Dispose();
    }

    void OnLog(LogType type, string message)
    {
        if (type == LogType.Exception) Errors.Add(message);
    }

    static CombatManager Cm => CombatManager.Instance;
    static bool InCombat(CombatManager old = null) => Cm != null && Cm != old && Cm.Room == Battle && Cm.ClientIsReady;
    static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    static BattleInstance Battle => GameManager.Connection.Battle;
    static Account Acc(string id) => Server.Accounts.ById[id];
    static BattleRoom Room => Rooms.All.Values.OfType<BattleRoom>().Last();
    static int Coins => GameManager.Data.profile.GetCurrecy(ItemType.SecondaryCurrency);
    static int Hp(string bar) => CombatManager.GetCreatureById(GameObject.Find(bar).GetComponent<UICombatStatusBar>().GameData.Id).LocalHitpoints;

    /// <summary>Alice in the lobby; a strong team (level 10 on the server) wins the dungeon for sure.</summary>
    void Begin(bool strong = false)
    {
        BootAndRegister("alice");
        if (strong)
            lock (Server.Gate)
                foreach (var c in Acc(GameManager.Data.profile.id).Creatures)
                {
                    c.level = 10;
                    c.experience = 150; // the game counts levels 1 and 2 (100 and 200 to the next)
                }
    }

    void OpenSelect()
    {
        Errors.Clear(); // only the errors from here on count
        Do("click DungeonPortal");
        Shows("playButton");
    }

    void Play()
    {
        Do("click playButton");
        Until(() => InCombat(), 60f);
    }

    /// <summary>Loop seconds that cover a minute of the server's turns, played in real time, at the loop's full speed-up.</summary>
    static float ServerMinute => 60f * EngineLoop.MaxSpeedup;

    static void MyTurn() => Until(() => Cm.IsInputTime && !Cm.IsDoingAnimations && Cm.ContextUserIsToAct, ServerMinute);

    static void Shows(string text) => Until(() => Do("screen").Contains(text), 10f);

    /// <summary>A message shows, then goes (so that the next one is a new one).</summary>
    static void Toast(string text)
    {
        Shows(text);
        Until(() => !Do("screen").Contains(text));
    }

    /// <summary>WaitFor that tells what the screen shows and the errors logged when it times out.</summary>
    static void Until(Func<bool> condition, float seconds = 30f)
    {
        if (!EngineLoop.RunUntil(condition, seconds)) Sees("(timed out)");
    }

    static void Result(string title)
    {
        Until(() => Do("screen").Contains("returnButton"), 900f); // simulated seconds: the server plays in real time
        Sees("title: " + title);
    }

    static void Sees(string text)
    {
        var screen = Do("screen");
        Assert.True(screen.Contains(text), text + " not in:\n" + screen + "\nerrors:\n" + string.Join("\n", Errors));
    }

    [Fact]
    public void DungeonSelectBracketsLevelsAndEnergy()
    {
        Begin();
        OpenSelect();
        Sees("difficultyText: Lvl 1 - 5"); // the team's average level is 1.3
        Sees("tearsUsage: 10");
        Do("click SwitchRight");
        Sees("difficultyText: Lvl 6 - 30");
        Do("click playButton");
        Toast("Level locked"); // the second bracket opens when the first is done
        Do("click SwitchRight");
        Sees("difficultyText: Lvl 1 - 5");
        EngineLoop.RunFrames(2); // the new path's items take their names
        Do("click Level2");
        Sees("selectedTitle: Dungeon 2");
        Do("click playButton");
        Toast("Level locked"); // dungeon 2 waits for dungeon 1
        Do("click Back");

        // a saved bracket that no longer exists, or a team between brackets, falls back to the first bracket
        PlayerPrefs.SetInt("lastDungeonSelection", 7);
        GameManager.Data.profile.energy.energy = 5;
        OpenSelect();
        Sees("difficultyText: Lvl 1 - 5");
        Do("click playButton");
        Toast("Not enough energy");

        // a join that the server refuses (its energy was spent elsewhere) leaves matchmaking free for another try
        lock (Server.Gate) Acc(GameManager.Data.profile.id).Energy.energy = 0;
        int refused = 0;
        Battle.PlayDungeon(0, 0, 0f, null, r => refused++);
        Until(() => refused == 1);
        Battle.PlayDungeon(0, 0, 0f, null, r => refused++);
        Until(() => refused == 2);

        // a victory shown before any combat manager exists reports its progress and offers no next dungeon
        GameManager.Data.profile.energy.energy = 100;
        GameManager.PopupOpen<ControllerCombatResult>().Initialize(new GameResultContract { didWin = true, rewards = new List<Item>(), creatures = new List<GameResultCreature>() });
        Shows("returnButton");
        Assert.False(Shown("NextDungeon"));
        Assert.Equal("Main", Scene);
        Assert.Empty(Errors);
    }

    [Fact]
    public void DungeonWonFromSelectToResultWithRewards()
    {
        Begin(strong: true); // the team wins for sure, about to level up
        int coins = Coins;
        OpenSelect();
        Play();
        Assert.Equal(90, GameManager.Data.profile.energy.energy); // spent when the match was found
        Assert.Equal(0, SessionData.playContext.dungeonIndex);
        Battle.PlayDungeon(0, 0);
        Toast("Already looking for a match");

        Do("click Autoplay"); // the server plays alice's turns too
        Shows("mainText: Autoplay | On");
        Result("Victory");
        Assert.Equal(3, Cm.Stage);
        Assert.True(Coins > coins + 40); // kills and the dungeon's 40 coins
        Assert.True(GameManager.Data.DungeonIsCompleted(0, 0));
        Assert.All(GameManager.Data.Team, z => Assert.True(z.EnoughExperienceToLevelUp &&
            NotificationRegistry.Instance.HasNotification(NotificationRegistry.Instance.GetAddress("upgrade_zee", z.id))));

        var first = Cm;
        Do("click NextDungeon");
        Until(() => InCombat(first), 60f);
        Assert.Equal(1, SessionData.playContext.dungeonIndex);
        Assert.Equal(80, GameManager.Data.profile.energy.energy);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TurnRefusesCooldownAndInvalidTargetThenAttacks()
    {
        Begin();
        OpenSelect();
        Play();
        MyTurn();
        Sees("stageNumber: 1");
        Do("click ability");
        Toast("This ability is recharging");
        var input = Cm.roundInput;
        Cm.SetDecisions(null); // a click before the round input exists reads the row's own creature
        Do("click ability");
        Toast("This ability is recharging");
        Cm.SetDecisions(input);
        Do("click basic");
        Do("click Ally2"); // not a target of an attack
        Assert.True(Cm.IsInputTime);
        Cm.combatActionManager.OnCancel(); // the selection closes: nothing stays marked and a click picks no target
        Assert.False(CombatActionManager.IsSelectingTarget || CombatManager.CreatureControllers.Any(c => c.IsMarkedForSelection));
        Do("click Enemy1");
        Assert.True(Cm.IsInputTime);
        Do("click basic");
        int hp = Hp("Enemy1");
        Do("click Enemy1"); // PERFORM_ATTACK
        Assert.False(Cm.IsInputTime);
        Until(() => Hp("Enemy1") < hp || Hp("Enemy1") == hp && Cm.Turn > 0); // a dodge leaves it whole
        Do("click Autoplay");
        Until(() => CombatManager.Creatures.Any(c => c.Team == TeamType.TeamA && c.LocalHitpoints < c.Metadata.GetHitpoints(null)), ServerMinute);

        // coins for a target that has no creature on the field are counted without a floating text
        int coins = Cm.coinsEarned;
        var reward = new TurnData { target = "gone", rewards = new List<Item> { new Item(Database.Config.config.DUNGEON_REWARDS_CURRENCY_ID.ToString(), "", 5) } };
        typeof(CombatManager).GetMethod("ShowRewards", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Cm, new object[]
            { new ActionPassData { data = new AttackDataLogsWrapper { invoker = CombatManager.Creatures.First(c => c.Team == TeamType.TeamA).Id, items = new List<TurnData> { reward } } } });
        Assert.Equal(coins + 5, Cm.coinsEarned);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LeftBattleIsAbortedAndReturnsToLobby()
    {
        Begin();
        int coins = Coins;
        OpenSelect();
        Play();
        var bar = GameObject.Find("Enemy1").GetComponent<UICombatStatusBar>();
        bar.SetHitpoints(bar.MaxHitpoints - 5, true); // as the bar's Init sets the server's hitpoints
        Assert.Equal(bar.MaxHitpoints - 5, Hp("Enemy1"));
        Do("click LeaveMatch");
        Until(() => Shown("Positive"));
        Do("click Positive"); // FORCE_LEAVE
        Result("Game aborted");
        Assert.Equal(coins, Coins);
        Assert.False(GameManager.Data.DungeonIsCompleted(0, 0));
        Do("click returnButton");
        WaitForLobby();
        Assert.Equal("Main", Scene);
        Assert.Empty(Errors);
    }

    [Theory]
    [InlineData(4700, "You were disconnected due to inactivity.")]
    [InlineData(4100, "Your account logged in on another device.")]
    public void DroppedConnectionReconnectsThenCloseCodeShowsPopup(int code, string text)
    {
        Begin();
        OpenSelect();
        Play();
        var combat = Cm;
        Action<int> close = c =>
        {
            lock (Server.Gate) foreach (var s in Room.Sessions.Values) s.Conn?.Close(c, "test");
        };
        var before = Battle.Current;
        close(1001); // the network drops
        Until(() => Battle.Current != before && Shown("Enemy1"));
        Assert.Same(combat, Cm); // the same scene, the same energy
        Assert.Equal(90, GameManager.Data.profile.energy.energy);
        MyTurn();
        Do("click Enemy1");
        Assert.False(Cm.IsInputTime);

        close(code);
        Shows(text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void DuelWithStakesBetweenTwoClients()
    {
        Begin();
        var alice = Acc(GameManager.Data.profile.id);
        Account bob;
        BattleRoom room;
        string token;
        lock (Server.Gate)
        {
            bob = Server.Accounts.Create("bob@example.com", "secret123", "bob");
            token = (string)JObject.FromObject(Server.Accounts.Issue(bob))["access_token"];
            room = BattleRoom.CreateDuel(alice, bob);
            Rooms.Add(room);
        }
        Battle.PlayDuel(room.Id); // as the accepted challenge does
        var join = new ColyseusClient(Server.RoomsUrl).JoinById<BattleState>(room.Id, new Dictionary<string, object> { { "access_token", token } });
        Until(() => join.IsCompleted);
        var bobRoom = join.Result;
        bobRoom.Send("IS_READY", "");
        Shows("lockInButton");
        Shows("title: bob");

        Do("click increaseButton");
        Do("click increaseButton");
        bobRoom.Send("STAKE_AMOUNT", 30);
        Shows("totalAmount: 50");
        Do("click lockInButton");
        bobRoom.Send("STAKE_LOCK_IN");
        Until(() => !Shown("lockInButton"));

        int stake = GameManager.Data.profile.GetCurrecy(ItemType.TemporaryCurrency);
        bobRoom.Leave(true); // bob gives up: alice wins his stake
        Result("Victory");
        Assert.Equal(stake + 30, GameManager.Data.profile.GetCurrecy(ItemType.TemporaryCurrency));

        // alice's card listens to her schema once, however often it is set up, and not after it goes
        var card = UICombat.Instance.user1;
        var schema = Cm.PlayerSchemas[card.Id];
        Func<int> listeners = () => ((Delegate)typeof(Colyseus.Schema.Schema).GetField("OnChange", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(schema))?.GetInvocationList().Length ?? 0;
        int n = listeners();
        card.Initialize(CombatManager.Users.First(u => u.Id == card.Id));
        Assert.Equal(n, listeners());
        UnityEngine.Object.DestroyImmediate(card.gameObject);
        Assert.Equal(n - 1, listeners());
        Assert.Empty(Errors);
    }
}
