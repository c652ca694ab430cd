/*
 * Links a looping ambience AudioSource on this object to AudioManager: enabling starts playback
 * and registers it by GameObject instance ID, and disabling unregisters it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioAmbienceEvent : MonoBehaviour
{
    public AudioData Data;
    public AudioSource Source { get; set; }


    private void Awake()
    {
        Source = GetComponent<AudioSource>();
    }


    void OnEnable()
    {
        AudioManager.Instance.PlayLobbyAmbience(this);
        AudioManager.Instance.RegisterAmbience(gameObject.GetInstanceID(),this);
    }

    void OnDisable()
    {
        AudioManager.Instance.UnRegisterAmbience(gameObject.GetInstanceID());
    }
}
