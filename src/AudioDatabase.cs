/*
 * Central asset holding the mixer groups and AudioData references that the audio code looks up by
 * name. AudioManager maps AudioGroup values to these mixer groups and picks music entries by
 * BackgroundMusicType. Two helpers turn gameplay enums into a sound: one for the surface a
 * NavMeshAgentBehaviour walks on and one for the kind of Prop. Both helpers read their AudioData
 * through Database.Audio rather than this instance's fields, and play it without a world position.
 */
using UnityEngine;
using UnityEngine.Audio;



[CreateAssetMenu(fileName = "Audio database", menuName = "Scriptable objects/Database/Audio", order = 1)]
public class AudioDatabase : ScriptableObject
{
    /// <summary>
    /// Mixer groups for Background, Effect and Ambiance AudioData; their audioMixer also exposes
    /// the volume parameters that are set from user settings.
    /// </summary>
    public AudioMixerGroup BackgroundGroup;
    public AudioMixerGroup EffectsGroup;
    public AudioMixerGroup AmbianceGroup;
    public AudioMixerGroup MasterGroup;

    public AudioData UIClick;
    
    public AudioData MenuMusic;
    public AudioData Loading;
    public AudioData CharacterBackground;
    public AudioData DungeonViewBackground;

    public AudioData UINode;


    public AudioData DesertAmbiance;
    public AudioData DesertLavaAmbiance;
    
    public AudioData FootWater;
    public AudioData FootSand;
    public AudioData FootGrass;
    public AudioData FootWood;
    public AudioData FootConcrete;
    
    public AudioData PropBarrel;
    public AudioData PropBox;
    public AudioData PropSkull;
    public AudioData PropVase;
    public AudioData PropStone;
    public AudioData DungeonPlayFly;
    public AudioData EmojiClick;
    public AudioData BossExplode;
    
    public AudioData DungeonGateOpen;
    public AudioData InvitationRequestShow;
    public AudioData InvitationRequestHide;
    public AudioData InvitationAccept;
    public AudioData InvitationDecline;
    
    public float PropCollisionSoundMaxDistance = 5;

    /// <summary>
    /// Surface types without a case play nothing.
    /// </summary>
    public void PlaySurfaceSound(NavMeshAgentBehaviour.WorldSurfaceType surfaceType, Vector3 position)
    {
        switch (surfaceType)
        {
            case NavMeshAgentBehaviour.WorldSurfaceType.Water:
                Database.Audio.FootWater.Play();
                break;
            case NavMeshAgentBehaviour.WorldSurfaceType.Sand:
                Database.Audio.FootSand.Play();
                break;
            case NavMeshAgentBehaviour.WorldSurfaceType.Grass:
                Database.Audio.FootGrass.Play();
                break;
            case NavMeshAgentBehaviour.WorldSurfaceType.Wood:
                Database.Audio.FootWood.Play();
                break;
            case NavMeshAgentBehaviour.WorldSurfaceType.Concrete:
                Database.Audio.FootConcrete.Play();
                break;
        }
    }


    /// <summary>
    /// Each prop entry is called with ?., which skips the call when the reference is null; prop
    /// types without a case play nothing.
    /// </summary>
    public void PlayPropSound(Prop.WorldPropType propType)
    {
        switch (propType)
        {
            case Prop.WorldPropType.barrel:
                Database.Audio.PropBarrel?.Play();
                break;
            case Prop.WorldPropType.box:
                Database.Audio.PropBox?.Play();
                break;
            case Prop.WorldPropType.skull:
                Database.Audio.PropSkull?.Play();
                break;
            case Prop.WorldPropType.vase:
                Database.Audio.PropVase?.Play();
                break;
            case Prop.WorldPropType.stone:
                Database.Audio.PropStone?.Play();
                break;
        }
    }
}
