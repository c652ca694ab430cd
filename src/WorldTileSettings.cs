/*
 * Holds the per-tile camera, light, ambient colour and audio settings that WorldTileManager either
 * applies at once or tweens towards when a tile becomes active.
 */
using UnityEngine;
using UnityEngine.Audio;


[CreateAssetMenu(fileName = "WorldChunk", menuName = "Scriptable objects/World/Chunk", order = 0)]
public class WorldTileSettings : ScriptableObject
{
    public AudioData introClip;
    public AudioData backgroundLoop;
    public AudioData ambienceLoop;
    public AudioData transitionSound;
    public AudioData runningSound;
    public int fieldOfView;
    public float directionalLightIntensity;
    public Vector3 lightRotation;
    public float shadowStrength;
    /// <summary>
    /// HDR colour pickers without alpha; these three colours feed RenderSettings ambient lighting.
    /// </summary>
    [ColorUsage(false, true)]
    public Color SkyColorHdr;
    [ColorUsage(false, true)]
    public Color EquatorColorHdr;
    [ColorUsage(false, true)]
    public Color GrounColorHdr;

    /// <summary>
    /// Seconds between the intro clip and the start of the background loop.
    /// </summary>
    public float introDelay = 4;

    /// <summary>
    /// Applies the three ambient colours at once, with no blending.
    /// </summary>
    public void SetRenderColors()
    {
        RenderSettings.ambientSkyColor = SkyColorHdr;
        RenderSettings.ambientEquatorColor = EquatorColorHdr;
        RenderSettings.ambientGroundColor = GrounColorHdr;
    }
}
