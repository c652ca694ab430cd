/*
 * Scales the AudioSource's pitch once at start by a random factor.
 */
using UnityEngine;


namespace EpicToonFX
{
	public class ETFXPitchRandomizer : MonoBehaviour
	{
		public float randomPercent = 10;

		void Start ()
		{
			// With randomPercent 10, the factor falls between 0.9 and 1.1.
			transform.GetComponent<AudioSource>().pitch *= 1 + Random.Range(-randomPercent / 100, randomPercent / 100);
		}
	}
}
