/*
 * Follows the background and ambiance loops through the lobby, dungeon selection, combat and an
 * aborted game's result. It then checks that a saved music level reaches the mixer in decibels,
 * and that a sound effect's voice pool caps, varies and mutes its plays.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests : EngineTest
{
    /// <summary>The clip of the looping source of that group that plays at full volume (fades done).</summary>
    static string Loop(AudioGroup group) => AudioManager.Instance.GetComponentsInChildren<AudioSource>()
        .FirstOrDefault(s => s.isPlaying && s.volume == 1f && s.loop && s.outputAudioMixerGroup == AudioManager.Instance.GetGroupByType(group))?.clip.name;

    [Fact]
    public void MusicFollowsLobbyDungeonSelectCombatAndResult()
    {
        BootAndRegister();
        WaitFor(() => Loop(AudioGroup.Background) == "MenuMusic");
        var ambience = GameObject.Find("LobbyAmbience").GetComponent<AudioSource>(); // registered by the lobby
        Assert.True(ambience.isPlaying && ambience.clip.name == "DesertAmbiance");
        Do("click Settings");
        Do("click audioTab");
        // Ambiance at 0 unloads the lobby clip rather than silencing it. At 1 the same clip plays
        // again.
        Do("type AmbianceSlider 0");
        Assert.Null(ambience.clip);
        Do("type AmbianceSlider 1");
        Assert.True(ambience.isPlaying && ambience.clip.name == "DesertAmbiance");
        Do("click Back");
        Do("click DungeonPortal");
        WaitFor(() => Loop(AudioGroup.Background) == "DungeonViewBackground");
        Do("click Back");
        WaitFor(() => Loop(AudioGroup.Background) == "MenuMusic");
        Do("click DungeonPortal");
        Do("click playButton");
        // Entering combat is a scene load, hence the 60 s wait. The forest level brings its own
        // music and its own ambience loop.
        WaitFor(() => Loop(AudioGroup.Background) == "forest_music", 60f);
        Assert.Equal("forest_ambience", Loop(AudioGroup.Ambiance));
        Do("click LeaveMatch");
        Do("click Positive");
        WaitFor(() => Shown("returnButton")); // the result of the aborted game: music muted, low-pass on
        Assert.Equal(0f, AudioManager.Instance.GetComponentsInChildren<AudioSource>().Single(s => s.clip.name == "forest_music").volume);
        Assert.Same(AudioManager.Instance.lowPassOn, AudioManager.Instance.lowPassOn.audioMixer.currentSnapshot);
    }

    [Fact]
    public void SoundEffectsKeepTheirVoiceCapAndDoNotRepeatTheLastClip()
    {
        new SimpleUserSettingsClass { musicLevel = 50 }.Save();
        Boot();
        WaitFor(() => Loop(AudioGroup.Background) == "Loading");
        Database.Audio.BackgroundGroup.audioMixer.GetFloat("backgroundVolume", out var music);
        // −6.02 dB is 20·log10(0.5), half the linear volume, which matches the saved level 50.
        Assert.Equal(-6.02f, music, 2);

        var click = Database.Audio.UIClick; // as every UIButton click plays it
        string last = null;
        // Each play within the cap gets a full-volume voice whose clip differs from the previous
        // one, while the earlier voices are still playing.
        for (int i = 0; i < click.maxVoices; i++)
        {
            var voice = click.Play();
            Assert.NotEqual(last, voice.Source.clip.name);
            Assert.Equal(1f, voice.Source.volume);
            last = voice.Source.clip.name;
        }
        Assert.Null(click.Play()); // every voice busy
        EngineLoop.RunFrames(61); // the 1 s clips end
        Assert.NotNull(click.Play());
        // Ended voices are reused, so the pool never grows past maxVoices.
        Assert.Equal(click.maxVoices, AudioManager.Instance.GetComponentsInChildren<AudioEvent>().Length);
        AudioManager.SetMixerVolumeLevel(UISettingsSlider.SettingType.Sound, UISettingsSlider.GetVolumeFromSliderValue(0f));
        // These frames let every voice end, so a null Play below comes from the mute and not from
        // a full pool.
        EngineLoop.RunFrames(61);
        Assert.Null(click.Play()); // muted: no voice at all
    }
}
