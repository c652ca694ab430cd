/*
 * Singleton that persists across scene loads and routes all playback. One-shot sounds go through
 * PlayClip, which skips silenced mixer groups and pools AudioEvent children per AudioData instance
 * ID, up to that asset's maxVoices. Music and ambience tracks are handed to the two
 * AudioBackgroundLooper components, which create their sources with CreateObject.
 * AudioAmbienceEvent objects register here and are started or stopped by the ambiance volume
 * callback. Startup must run before registration does anything, because it creates the ambience
 * dictionary and applies saved volume levels to the mixer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Pool of AudioEvents keyed by the AudioData instance ID passed to PlayClip; each list grows
    /// up to that asset's maxVoices.
    /// </summary>
    private Dictionary<int, List<AudioEvent>> _audioEventDict=new Dictionary<int, List<AudioEvent>>();

    public AudioEvent audioEventTemplate;

    [SerializeField] public AudioDatabase _database;
	[SerializeField] public AudioMixerSnapshot lowPassOff;
	[SerializeField] public AudioMixerSnapshot lowPassOn;
	[SerializeField] public AudioBackgroundLooper BackgroundMusic;
	[SerializeField] public AudioBackgroundLooper Ambience;
    
    public AudioSource combatSourceTemplate;

    public int musicLevel = 0;
    public int ambianceLevel = 0;
    /// <summary>
    /// Stays null until Startup runs in Start, so RegisterAmbience and UnRegisterAmbience ignore
    /// any ambience that arrives earlier.
    /// </summary>
    private Dictionary<int, AudioAmbienceEvent> Ambiences;

    public static AudioManager Instance;

    /// <summary>
    /// The first instance becomes Instance and survives scene loads; any later copy destroys its
    /// whole GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (Instance != null)
        {
            Startup(); 
        }
    }

    /// <summary>
    /// Static events that other code raises with a 0-100 level; this instance is subscribed only
    /// while it is enabled.
    /// </summary>
    public static System.Action<int> BackgroundVolumeChanged;
    public static System.Action<int> AmbianceVolumeChanged;


    void OnEnable()
    {
        BackgroundVolumeChanged += OnBackgroundVolumeChanged;
        AmbianceVolumeChanged += OnAmbianceVolumeChanged;
    }

    void OnDisable()
    {
        BackgroundVolumeChanged-= OnBackgroundVolumeChanged;
        AmbianceVolumeChanged -= OnAmbianceVolumeChanged;
    }

    /// <summary>
    /// A positive level restarts every registered ambience whose clip was cleared. A level of zero
    /// stops each one and clears its clip, which is what marks it for a restart later.
    /// </summary>
    private void OnAmbianceVolumeChanged(int level)
    {
        ambianceLevel = level;
        if (ambianceLevel > 0)
        {
            foreach (var amb in Ambiences)
            {
                if(amb.Value.Source.clip==null)
                    Instance.PlayLobbyAmbience(amb.Value);
            }
        }
        else
        {
            foreach (var amb in Ambiences)
            {
                if(amb.Value.Source.clip!=null)
                {
                    amb.Value.Source.Stop();
                    amb.Value.Source.clip = null;
                }
            }
        }
    }

    private void OnBackgroundVolumeChanged(int level)
    {
        musicLevel = level;
    }

    /// <summary>
    /// Runs in a fixed order: mixer levels first, then the low-pass-off snapshot, then an empty
    /// ambience registry.
    /// </summary>
    private void Startup()
    {
        ResetSoundLevels();
        Instance.EnableLowpass(false);
        Ambiences = new Dictionary<int, AudioAmbienceEvent>();
    }

    /// <summary>
    /// Settings store levels from 0 to 100, with -1 meaning unset; unset values become 100, and a
    /// missing settings object is created, in which case the result is saved back. Each level is
    /// divided by 100 and converted by UISettingsSlider into a mixer value; for example, musicLevel
    /// 50 becomes slider value 0.5 before conversion.
    /// </summary>
    public static void ResetSoundLevels()
    {
        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");

        bool changed = false;
        if (settings == null)
        {
            settings = new SimpleUserSettingsClass();
            settings.musicLevel = 100;
            settings.soundLevel = 100;
            changed = true;
        }

        if (settings.soundLevel == -1)
        {
            settings.soundLevel = 100;
            changed = true;
        }

        if (settings.musicLevel == -1)
        {
            settings.musicLevel = 100;
            changed = true;
        }

        if (settings.ambianceLevel == -1)
        {
            settings.ambianceLevel = 100;
            changed = true;
        }

        var musicValue = UISettingsSlider.GetVolumeFromSliderValue(settings.musicLevel / 100f);
        SetMixerVolumeLevel(UISettingsSlider.SettingType.Music, musicValue);

        var soundValue = UISettingsSlider.GetVolumeFromSliderValue(settings.soundLevel / 100f);
        SetMixerVolumeLevel(UISettingsSlider.SettingType.Sound, soundValue);

        var ambianceValue = UISettingsSlider.GetVolumeFromSliderValue(settings.ambianceLevel / 100f);
        SetMixerVolumeLevel(UISettingsSlider.SettingType.Ambiance, ambianceValue);

        if (changed) settings.Save();


        Instance.musicLevel = settings.musicLevel;
        Instance.ambianceLevel = settings.ambianceLevel;
    }

    public void RegisterAmbience(int id, AudioAmbienceEvent source)
    {
        if (Ambiences == null) return;
        // A second registration with the same GameObject ID is ignored.
        if(Ambiences.ContainsKey(id))
            return;
        
        Ambiences.Add(id,source);
        // Enabling the manager on the first ambience, and disabling it when the last one leaves,
        // also subscribes or unsubscribes the static volume handlers through OnEnable and
        // OnDisable.
        if (Ambiences.Count == 1 && this != null && gameObject != null)
        {
            this.enabled = true;
        }
    }

    public void UnRegisterAmbience(int id)
    {
        if (Ambiences == null) return;

        if (!Ambiences.ContainsKey(id))
            return;
        Ambiences.Remove(id);
        if (Ambiences.Count == 0 && this != null && gameObject != null)
        {
            this.enabled = false;
        }
    }

    public void ToggleMasterVolume(bool isEnabled)
    {
        if (isEnabled)
        {
            SetMixerVolumeLevel(UISettingsSlider.SettingType.AudioMaster,0);
        }
        else
        {
            SetMixerVolumeLevel(UISettingsSlider.SettingType.AudioMaster,UISettingsSlider.MinVolume);
        }
    }

    /// <summary>
    /// AudioMixer.SetFloat has no effect and returns false if the named parameter is not exposed on
    /// that mixer.
    /// </summary>
    public static void SetMixerVolumeLevel(UISettingsSlider.SettingType type, float volume)
    {
        switch (type)
        {
            case UISettingsSlider.SettingType.Music:
                Database.Audio.BackgroundGroup.audioMixer.SetFloat("backgroundVolume",volume);
                break;
            case UISettingsSlider.SettingType.Sound:
                Database.Audio.EffectsGroup.audioMixer.SetFloat("effectsVolume",volume);
                break;
            case UISettingsSlider.SettingType.Ambiance:
                Database.Audio.EffectsGroup.audioMixer.SetFloat("ambianceVolume",volume);
                break;
            case UISettingsSlider.SettingType.AudioMaster:
                Database.Audio.MasterGroup.audioMixer.SetFloat("masterVolume",volume);
                break;
        }
    }
    
    /// <summary>
    /// Maps an AudioGroup to the mixer parameter that PlayClip and PlayLobbyAmbience read to test
    /// for silence; any other group yields an empty string.
    /// </summary>
    public static string GetVolumeParameterBySettingType(AudioGroup type)
    {
        switch (type)
        {
            case AudioGroup.Background:
                return "backgroundVolume";
            case AudioGroup.Effect:
                return "effectsVolume";
            case AudioGroup.Ambiance:
                return "ambianceVolume";
        }

        return string.Empty;
    }

	public void EnableLowpass(bool state)
    {
		if (state)
        {
			// Both snapshots switch over 0.01 seconds, which is effectively at once.
			lowPassOn.TransitionTo(.01f);
		}
        else
        {
            lowPassOff.TransitionTo(.01f);
        }
    }

    public static BackgroundMusicType GetBackgroundMusicThatShouldBePlayed()
    {
        return BackgroundMusicType.Lobby;
    }

    /// <summary>
    /// Lobby and CharacterBackground fade both out and in, DungeonViewBackground cuts the old track
    /// and fades the new one in, and Loading cuts both ways. Types without a case leave
    /// backgroundData null, which makes the looper fade the music out. ambienceData is never
    /// assigned here, so the Ambience looper is always told to fade out.
    /// </summary>
    public void PlayBackgroundMusic(BackgroundMusicType musicType, bool randomTime = false)
    {
        AudioData backgroundData = null;
        AudioData ambienceData = null;

        bool instantFadeout = false;
        bool instantFadein = false;
        if (musicType == BackgroundMusicType.Lobby)
        {
            backgroundData = _database.MenuMusic;
        }
        else if (musicType == BackgroundMusicType.DungeonViewBackground)
        {
            backgroundData = _database.DungeonViewBackground;
            instantFadeout = true;
        }
        else if (musicType == BackgroundMusicType.Loading)
        {
            backgroundData = _database.Loading;
            instantFadein = true;
            instantFadeout = true;
        }
        else if (musicType == BackgroundMusicType.CharacterBackground)
        {
            backgroundData = _database.CharacterBackground;
        }

        BackgroundMusic.PlayBackgroundMusic(backgroundData, randomTime, instantFadeout, instantFadein);

        if (Ambience != null)
            Ambience.PlayBackgroundMusic(ambienceData, randomTime);
    }

    public void PlayBackgroundMusic(AudioData music, bool randomTime = false)
    {
        BackgroundMusic.PlayBackgroundMusic(music, randomTime);
    }

    public AudioEvent PlayClip(int id, AudioData data, bool useWorldPosition, Vector3 position)
    {
        // Silence test: a group whose exposed volume is at or below -79 gets no event at all,
        // since the mixer's attenuation bottoms out at -80 dB.
        AudioMixerGroup group = GetGroupByType(data.group);
        string volumeParameter = GetVolumeParameterBySettingType(data.group);

        group.audioMixer.GetFloat(volumeParameter, out var volume);
        if (IsSilance(volume))
        {
            return null;
        }

        // Returns null when all maxVoices events for this asset are busy, and the sound is then
        // dropped.
        AudioEvent audioEvent = GetEvent(id, data.maxVoices);

        if (!audioEvent)
        {
            return  null;
        }
        audioEvent.SetAudioData(data);
        audioEvent.Source.Play();

        // Positional playback copies the rolloff, reverb mix, spatial blend and spread curves,
        // plus the distance settings, from combatSourceTemplate. spatialBlend is then set to 1 for
        // 3D or 0 for 2D.
        if (useWorldPosition)
        {
            audioEvent.transform.position = position;
            audioEvent.Source.SetCustomCurve(AudioSourceCurveType.CustomRolloff,combatSourceTemplate.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
            audioEvent.Source.SetCustomCurve(AudioSourceCurveType.ReverbZoneMix, combatSourceTemplate.GetCustomCurve(AudioSourceCurveType.ReverbZoneMix));
            audioEvent.Source.SetCustomCurve(AudioSourceCurveType.SpatialBlend, combatSourceTemplate.GetCustomCurve(AudioSourceCurveType.SpatialBlend));
            audioEvent.Source.SetCustomCurve(AudioSourceCurveType.Spread, combatSourceTemplate.GetCustomCurve(AudioSourceCurveType.Spread));
            audioEvent.Source.minDistance = combatSourceTemplate.minDistance;
            audioEvent.Source.maxDistance = combatSourceTemplate.maxDistance;
            audioEvent.Source.rolloffMode = combatSourceTemplate.rolloffMode;
        }
        audioEvent.Source.spatialBlend = useWorldPosition ? 1 : 0;
        return audioEvent;
    }

    private bool IsSilance(float volume)
    {
        return volume <= -79f;
    }

    public void PlayAmbience(AudioData ambience, bool randomTime = false)
    {
        Ambience.PlayBackgroundMusic(ambience, randomTime);
    }

    /// <summary>
    /// Starts a registered ambience on its own AudioSource unless its group is silent; with several
    /// clips one is chosen uniformly at random, and the source always loops.
    /// </summary>
    public void PlayLobbyAmbience(AudioAmbienceEvent ambienceEvent)
    {
        if (ambienceEvent == null || ambienceEvent.Data == null)
        {
            return;
        }

        AudioMixerGroup group = GetGroupByType(ambienceEvent.Data.group);
        string volumeParameter = GetVolumeParameterBySettingType(ambienceEvent.Data.group);

        group.audioMixer.GetFloat(volumeParameter, out var volume);
        if (IsSilance(volume))
        {
            return;
        }

        var source = ambienceEvent.Source;
        int clipCount = ambienceEvent.Data.clips.Count;

        if (clipCount > 1)
        {
            source.clip = ambienceEvent.Data.clips[UnityEngine.Random.Range(0, clipCount)];
        }
        else
        {
            source.clip = ambienceEvent.Data.clips[0];
        }

        source.loop = true;
        // Without a customMixer, the source keeps whatever output group it already has.
        if (ambienceEvent.Data.customMixer!=null)
        {
            source.outputAudioMixerGroup = ambienceEvent.Data.customMixer;
        }
        source.Play();  
    }
    /// <summary>
    /// Creates a child of the manager, so the source survives scene loads along with it;
    /// AudioBackgroundLooper destroys it when it replaces the track.
    /// </summary>
    public AudioSource CreateObject(AudioData data, bool overrideLoop, bool shouldLoop)
    {
        GameObject obj = new GameObject { name = data.name };
        obj.transform.SetParent(gameObject.transform);

        AudioSource source = obj.AddComponent<AudioSource>();

        source.clip = data.GetRandomClip();

        if (data.customMixer == null)
        {
            source.outputAudioMixerGroup = Instance.GetGroupByType(data.group);
        }
        else
        {
            source.outputAudioMixerGroup = data.customMixer;
        }

        // If overrideLoop is true, shouldLoop decides looping; otherwise the asset's own loop flag
        // is kept.
        source.loop = overrideLoop ? shouldLoop : data.loop;
        source.playOnAwake = false;

        return source;
    }


    public AudioMixerGroup GetGroupByType(AudioGroup groupType)
    {
        switch (groupType)
        {
            case AudioGroup.Background:
                return Database.Audio.BackgroundGroup;
            
            case AudioGroup.Effect:
                return Database.Audio.EffectsGroup;

            case AudioGroup.Ambiance:
                return Database.Audio.AmbianceGroup;
        }

        return null;
    }

    /// <summary>
    /// Destroys every pooled event for the key and drops the list, so the next PlayClip starts a
    /// fresh pool with one event.
    /// </summary>
    public void RemoveAudioEvent(int key)
    {
        if (_audioEventDict.ContainsKey(key))
        {
            List<AudioEvent> audioEvents = _audioEventDict[key];

            for (int i = 0; i < audioEvents.Count; i++)
            {
                Destroy(audioEvents[i].gameObject);
            }

            _audioEventDict.Remove(key);
        }
    }
    /// <summary>
    /// The first request for an ID creates its list with one event. Later requests reuse the first
    /// idle event, or any event whose data is in the Background group even while it plays, so music
    /// restarts on the same event. Otherwise the list grows; for example, with maxVoices 5 and five
    /// busy events the result is null.
    /// </summary>
    private AudioEvent GetEvent(int id, int maxVoices)
    {
        if (!_audioEventDict.TryGetValue(id, out var list))
        {
            list = new List<AudioEvent>();

            var result = CreateAudioEvent();

            list.Add(result);
            _audioEventDict.Add(id, list);

            return result;
        }

        foreach (var item in list)
        {
            if ((item!=null && !item.IsBusy)|| item.IsMusic)
            {
                return item;
            }
        }

        // Take new one.
        if (list.Count < maxVoices)
        {
            var result = CreateAudioEvent();
            _audioEventDict[id].Add(result);
            return result;
        }

        return null;
    }

    /// <summary>
    /// Clones the template under the manager, so pooled events persist along with it.
    /// </summary>
    private AudioEvent CreateAudioEvent()
    {
        return Instantiate(audioEventTemplate, transform);
    }
}
