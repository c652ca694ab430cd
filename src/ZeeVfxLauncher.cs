/*
 * Test-scene controller for previewing creature ability effects. It steps through
 * Database.Characters with vfxIndex. SetActiveVFX rebuilds the playing field for the chosen
 * creature, team sizes, boss flag and environment tile, and makes the creature's ability 1 the
 * current action. Basic, Run and LowHpAbility pass a CombatAction to RunFX, which starts one
 * ZeeVfxSystem per effect and a millisecond timer. StopAll kills those systems and destroys
 * registered auras. OnStopRecord writes the measured time into the current action's TotalTime.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZeeVfxLauncher : MonoBehaviour
{
    [SerializeField] private int friendlySize = 3;

    [SerializeField] private int enemySize = 3;

    private List<ZeeVfxSystem> _ongoingSystems = new List<ZeeVfxSystem>();
    private List<GameObject> _ongoingAuras = new List<GameObject>();

    public ZeeVfxPlayingField _playingField { get; private set; } 

    /// <summary>
    /// Set to this in Awake without checking for an existing instance, so it refers to the launcher
    /// that woke most recently.
    /// </summary>
    public static ZeeVfxLauncher Instance = null;

    public TMP_Text mapName;

    public UIButton lowHpAbilityButton;
    public TMP_Text vfxName;

    public TMP_Dropdown friendlySizeDd;
    public TMP_Dropdown enemySizeDd;

    public TMP_Text timer;

    public CombatAction currentCombatAction; 

    private int vfxIndex;
    public List<int> to;
    public Toggle autoDestroy;
    public Toggle RecordTime;
    private bool countTime;
    public float time;
    public float maxTime;
    private bool addBoss;

    void Awake()
    {
        _playingField = FindObjectOfType<ZeeVfxPlayingField>();
        Instance = this; 
        timer.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        RecordTime.onValueChanged.AddListener(x =>
        {
            // The timer label is visible only while RecordTime is on.
            timer.gameObject.SetActive(x);
        });
    }

    void Update()
    {
        if (RecordTime.isOn)
        {
            if (countTime)
            {
                time += Time.deltaTime;
                // Shows elapsed milliseconds as a whole number: 1.2345 seconds shows as 1234.
                timer.SetText((int) (time * 1000));
            }
        }
    }

    public void OnStopRecord()
    {
        StopTimer();
        if (currentCombatAction == null)
            return;
        var recordedTime = (int)(time * 1000);
        timer.SetText(string.Format("Recorded <b>{0}</b> over {1}", recordedTime, currentCombatAction.TotalTime));

        // Overwrites TotalTime on the current action; RunFX reads it as maxTime the next time that
        // action runs.
        currentCombatAction.TotalTime = recordedTime;
    }

    private void StopTimer()
    {
        timer.SetText("");
        countTime = false;
    }

    void Start()
    {
        vfxIndex = 0;
        SetActiveVFX();
    }

    public void OnTeamAmountValueChanged()
    {
        // Dropdown indices start at 0, so option 0 means a team of one.
        friendlySize = friendlySizeDd.value + 1;
        enemySize = enemySizeDd.value + 1;
        SetActiveVFX();
    }

    public void AgienstBoss()
    {
        addBoss = !addBoss;
        SetActiveVFX();
    }
    
    public List<ZeeData> ItemList
    {
        get
        {
            // Built fresh from the database on every access, so each ItemList use here creates a
            // new list.
            return Database.Characters.characters.ToList();
        }
    }

    public void SwitchToRight()
    {
        StopAll();
        vfxIndex++;
        // Wraps around: stepping past the last character returns to index 0, and stepping below 0
        // goes to the last.
        if (vfxIndex >= ItemList.Count) { vfxIndex = 0; }
        SetActiveVFX();
    }

    public void Randomize()
    {
        // Keeps the same creature and rebuilds the field through SetActiveVFX.
        SetActiveVFX();
    }

    public void SwitchToLeft()
    {
        StopAll();
        vfxIndex--;
        if (vfxIndex < 0) { vfxIndex = ItemList.Count - 1; }
        SetActiveVFX();
    }

    public void SelectAbilityObj()
    {
        var creatureMetadata = ItemList[vfxIndex];
        var effectPair = creatureMetadata.GetAbility(1).abilityEffects.FirstOrDefault();
    }

    public void SelectLowHpObj()
    {
        var creatureMetadata = ItemList[vfxIndex];
        var effectPair = Database.Characters.GetCombatAction(creatureMetadata.serverStats.beforeTurn[0].ability).abilityEffects.FirstOrDefault();
    }

    public void SelectBasicObj()
    {
        var creatureMetadata = ItemList[vfxIndex];

        CombatAction action;
        if (creatureMetadata.customDirectAttack)
            action = creatureMetadata.CustomDirectAttack;
        else
            action = Database.Characters.GetCombatAction("direct_attack");
    }

    private void SetActiveVFX()
    {
        var zeeData = ItemList[vfxIndex];

        // Clears any running timer before the field is rebuilt.
        StopTimer();

        // Ability 1 is the ability being previewed. When it is missing, the label says so and Run
        // does nothing.
        CombatAction combatAction = ItemList[vfxIndex].GetAbility(1);
        if (combatAction != null)
        {
            currentCombatAction = combatAction;
            vfxName.SetText(combatAction.Name);
        }
        else
        {
            currentCombatAction = null;
            vfxName.SetText("ability missing");
        }

        // The low-HP button appears only when the creature's first beforeTurn entry names an
        // ability, which is the entry LowHpAbility reads.
        lowHpAbilityButton.gameObject.SetActive(ItemList[vfxIndex].serverStats.beforeTurn != null && ItemList[vfxIndex].serverStats.beforeTurn.Count > 0 && !string.IsNullOrEmpty(ItemList[vfxIndex].serverStats.beforeTurn[0].ability));

        _playingField.Regenerate(friendlySize, enemySize, zeeData.id, addBoss);
        // The map label drops WorldChunkSettings from the tile settings' name, so a name like
        // ForestWorldChunkSettings shows as Forest.
        mapName.SetText(_playingField.GetCuurentPrefab().settings.name.Replace("WorldChunkSettings", " ").Trim());
    }

    public void Basic()
    {
        var creatureMetadata = ItemList[vfxIndex];

        CombatAction action;
        // Creatures flagged customDirectAttack use their own attack; all others share the
        // database's direct_attack action.
        if (creatureMetadata.customDirectAttack)
            action = creatureMetadata.CustomDirectAttack;
        else
            action = Database.Characters.GetCombatAction("direct_attack");

        RunFX(action);
    }

    public void Run()
    {
        var ability = ItemList[vfxIndex].GetAbility(1);
        if (ability != null)
            RunFX(ability);
    }

    public void SelectEnvironmentSettings()
    {
        StopTimer();
    }

    public void SelectEnvironmentPrefab()
    {
        StopTimer();
    }

    public void LowHpAbility()
    {
        // Reads beforeTurn[0]; the button that calls this is shown only when that entry names an
        // ability.
        RunFX(Database.Characters.GetCombatAction(ItemList[vfxIndex].serverStats.beforeTurn[0].ability));
    }

    public void ChangeEnvironmentForward()
    {
        // Changing tile rebuilds the field so the creatures and map label follow the new
        // environment.
        _playingField.NextTile();
        SetActiveVFX();
    }

    public void ChangeEnvironmentBack()
    {
        _playingField.PreviousTile();
        SetActiveVFX();
    }

    /// <summary>
    /// Plays every effect of the action, cast by creature index 1 of the playing field (index 0 in
    /// a team of one) on the targets it picks, and starts the timer.
    /// </summary>
    public void RunFX(CombatAction combatAction)
    {
        // Runs only in play mode; otherwise it logs an error and returns.
        if (!Application.isPlaying)
        {
            Debug.LogError("Used when application is running!");
            return;
        }

        // With autoDestroy on, effects from earlier runs are killed first; with it off, they keep
        // playing alongside the new ones.
        if (autoDestroy.isOn)
        {
            StopAll();
        }

        countTime = true;
        time = 0;
        maxTime = combatAction.TotalTime;
        currentCombatAction = combatAction;

        int invokerIndex = Mathf.Min(1, _playingField.fcombatCreatures.Count - 1);
        foreach (var ability in combatAction.abilityEffects)
        {
            // Each effect entry pairs an id (Key) with a ZeeVfxSystem prefab (Value), which is
            // instantiated here and launched on the current tile.
            var instance = Instantiate(ability.Value);
            var vfxPlayingField = FindObjectOfType<ZeeVfxPlayingField>();
            var actionData = new ActionPassData
            {
                action = combatAction
            };
            var launchData = new ZeeVfxSystem.ZeeVfxParams
            {
                effectId = ability.Key,
                invoker = vfxPlayingField.fcombatCreatures[invokerIndex],
                targets = vfxPlayingField.GetTargetsForAction(vfxPlayingField.fcombatCreatures[invokerIndex].GameData.Id, combatAction),
                actionPassData = actionData
            };
            instance.LaunchFx(launchData, _playingField.currentTile);

            // Tracked so StopAll can kill it later.
            _ongoingSystems.Add(instance);
        }
    }

    public void AddAura(GameObject aura)
    {
        if (_ongoingAuras == null)
        {
            // Recreates the list if it is null, so auras can still be registered.
            _ongoingAuras = new List<GameObject>();
        }

        _ongoingAuras.Add(aura);
    }

    public void StopAll()
    {
        StopTimer();

        for (int i = 0; i < _ongoingSystems.Count; i++)
        {
            // Entries whose objects were already destroyed compare equal to null in Unity and are
            // skipped.
            if (_ongoingSystems[i] != null)
            {
                _ongoingSystems[i].KillFx();
            }
        }

        _ongoingSystems.Clear();

        if (_ongoingAuras != null)
        {
            for (int i = 0; i < _ongoingAuras.Count; i++)
            {
                if (_ongoingAuras[i] != null)
                {
                    // Before an aura is destroyed, a ZeeVfxReferenceSystem on it, if present, has
                    // Launch called.
                    var reference = _ongoingAuras[i].GetComponent<ZeeVfxReferenceSystem>();
                    if (reference != null)
                    {
                        reference.Launch();
                    }

                    Destroy(_ongoingAuras[i].gameObject);
                }
            }
            _ongoingAuras.Clear();
        }
    }
}
