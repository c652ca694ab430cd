using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VfxPreviewTests : EngineTest
{
    static int Playing() => Object.FindObjectsOfType<ZeeVfxSystem>().Length;

    [Fact]
    public void AbilityPlayedInThePreviewReachesItsEnd()
    {
        Boot();
        WaitFor(() => Shown("Accept"));
        Do("click Accept");
        WaitFor(() => Shown("RegisterTabButton")); // data downloaded; nothing in the game loads the preview

        // a creature given new metadata after metadata that loads no body (level 0) takes the new body
        var none = new GameObject("none").AddComponent<CreatureController>();
        none.Init(new CreatureMetadata(), "", 0);
        none.Init(new CreatureMetadata(new CreatureMetadata.CreatureBuildSettings { prefferedCreatureId = "zee_grass", uniqueId = "z" }), "", 0);
        EngineLoop.RunFrames(2);
        Assert.True(none.CreatureIsReady);
        // a body whose creature has fewer than four attributes still takes its animator
        var body = none.Body;
        body.Animator = null;
        body.Init(new CreatureMetadata { attributes = none.MetaData.attributes.Take(2).ToArray() }, (Body)Database.Characters.GetCharacter("zee_grass").bodyAssets[0].OperationHandle.Result);
        Assert.NotNull(body.Animator);

        SceneManager.LoadScene("VfxPreview");
        EngineLoop.RunFrames(3);
        var field = Object.FindObjectOfType<ZeeVfxPlayingField>();
        Assert.Equal(4f, field.ecombatCreatures[1].transform.position.x - field.ecombatCreatures[0].transform.position.x);

        Do("click SwitchToRight"); // the water creature, with a low-HP heal
        // the creatures coming in load their ability's sounds
        var sound = ScriptableObject.CreateInstance<AudioData>();
        sound.clips = new List<AudioClip> { AudioClip.Create("cast", 44100, 1, 44100, false) };
        sound.clips[0].UnloadAudioData();
        var items = Database.Characters.Abilities.SelectMany(a => a.abilityEffects.Values).SelectMany(fx => fx.FxList).ToList();
        items.ForEach(i => i.EffectSound = sound);
        Do("click ChangeEnvironmentForward");
        Assert.Equal(AudioDataLoadState.Loaded, sound.clips[0].loadState);
        items.ForEach(i => i.EffectSound = null);
        Do("type friendlySizeDd 1"); // a team of one casts too
        Assert.Equal("desert", ZeeVfxLauncher.Instance.mapName.text);
        Assert.Single(field.fcombatCreatures);
        EngineLoop.RunFrames(5); // the bodies load
        // a creature's size follows the camera's distance, also when the camera moves a little each frame
        var zee = field.fcombatCreatures[0].transform;
        var cam = field.cameraGame.camera.transform;
        cam.position = zee.position + new Vector3(0, 0, -20);
        EngineLoop.RunFrames(1);
        Assert.Equal(1.25f, zee.localScale.x, 3);
        for (int i = 0; i < 30; i++)
        {
            cam.position += new Vector3(0, 0, -0.1f); // 0.003 larger each frame
            EngineLoop.RunFrames(1);
        }
        Assert.InRange(zee.localScale.x, 1.33f, 1.345f); // 1.34375 at 23
        Do("click RecordTime");
        Do("click Run");
        Assert.Equal(1, Playing());
        EngineLoop.RunFrames(60);
        Do("click OnStopRecord");
        Assert.InRange(ZeeVfxLauncher.Instance.currentCombatAction.TotalTime, 950, 1050);
        Do("click Basic");
        Do("click LowHpAbility");
        Assert.Equal(3, Playing());
        WaitFor(() => Playing() == 0, 15f);
    }
}
