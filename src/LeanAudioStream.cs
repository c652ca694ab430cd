/*
 * Plays a prepared float sample buffer, with position as the shared read cursor; the two methods'
 * signatures fit Unity's AudioClip PCM reader and set-position callbacks.
 */
using UnityEngine;

public class LeanAudioStream
{

    public int position;
    public AudioClip audioClip;
    public float[] audioArr;

    public LeanAudioStream(float[] audioArr)
    {
        this.audioArr = audioArr;
    }

    /// <summary>
    /// Copies data.Length samples starting at position and advances the cursor. Reading past the
    /// end of audioArr throws IndexOutOfRangeException.
    /// </summary>
    public void OnAudioRead(float[] data)
    {
        int count = 0;
        while (count < data.Length)
        {
            data[count] = audioArr[position];

            position++;
            count++;
        }
    }

    public void OnAudioSetPosition(int newPosition)
    {
        position = newPosition;
    }
}
