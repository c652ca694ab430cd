// Stand-in for the camera shake asset's Welsatia.CameraShake.ShakeManager / ShakeResult (src keeps only Clock and
// ClockTarget): named presets start decaying shakes on the engine clock; cameras read the summed local offset each
// frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welsatia.CameraShake
{
    /// <summary>Offset for this frame. DoProcessShake is true while a shake runs (and for a short moment after it
    /// ended, with a zero offset, so cameras settle back on their rest pose).</summary>
    public struct ShakeResult
    {
        public bool DoProcessShake;
        public Vector3 ShakeLocalPos;
        public Quaternion ShakeLocalRot;
    }

    public class ShakeManager
    {
        private static ShakeManager _instance;

        public static ShakeManager I
        {
            get
            {
                if (_instance == null) _instance = new ShakeManager();
                return _instance;
            }
        }

        private class Preset
        {
            public float Duration;
            public float Frequency;
            public Vector3 PositionAmplitude;
            public Vector3 RotationAmplitude;

            public Preset(float duration, float frequency, Vector3 position, Vector3 rotation)
            {
                Duration = duration;
                Frequency = frequency;
                PositionAmplitude = position;
                RotationAmplitude = rotation;
            }
        }

        private class Shake
        {
            public Preset Preset;
            public float StartTime;
            public float Seed;
        }

        /// <summary>Preset names as src passes them (ZeeVfxSystem.ShakeEffectType.ToString()).</summary>
        private static readonly Dictionary<string, Preset> Presets = new Dictionary<string, Preset>
        {
            { "MiniExplosion", new Preset(0.35f, 22f, new Vector3(0.12f, 0.12f, 0.05f), new Vector3(0.6f, 0.6f, 0.8f)) },
            { "Hit", new Preset(0.2f, 30f, new Vector3(0.08f, 0.06f, 0.03f), new Vector3(0.3f, 0.3f, 0.5f)) },
            { "VerticalExplosion", new Preset(0.5f, 18f, new Vector3(0.03f, 0.3f, 0.03f), new Vector3(1.2f, 0.2f, 0.2f)) },
            { "LongExplosion", new Preset(1.5f, 16f, new Vector3(0.18f, 0.18f, 0.08f), new Vector3(0.8f, 0.8f, 1.2f)) },
        };

        private const float SettleTime = 0.1f;

        private readonly List<Shake> _shakes = new List<Shake>();
        private readonly System.Random _random = new System.Random();
        private float _lastActiveTime = float.NegativeInfinity;

        public void AddShake(string presetName)
        {
            Preset preset;
            if (presetName == null || !Presets.TryGetValue(presetName, out preset))
            {
                Debug.LogWarning("ShakeManager: unknown shake preset '" + presetName + "'");
                return;
            }
            _shakes.Add(new Shake { Preset = preset, StartTime = Time.time, Seed = (float)_random.NextDouble() * 100f });
        }

        /// <summary>Sum of the running shakes at the current engine time; each one's amplitude falls off to zero
        /// over its duration.</summary>
        public ShakeResult UpdateAndGetShakeResult()
        {
            float now = Time.time;
            Vector3 position = Vector3.zero;
            Vector3 euler = Vector3.zero;
            for (int i = _shakes.Count - 1; i >= 0; i--)
            {
                var shake = _shakes[i];
                float t = now - shake.StartTime;
                if (t >= shake.Preset.Duration || t < 0f)
                {
                    if (t >= shake.Preset.Duration) _shakes.RemoveAt(i);
                    continue;
                }
                float decay = 1f - t / shake.Preset.Duration;
                decay *= decay;
                float phase = (t + shake.Seed) * shake.Preset.Frequency;
                var p = shake.Preset.PositionAmplitude;
                var r = shake.Preset.RotationAmplitude;
                position += new Vector3(
                    p.x * Wave(phase, 1.0f),
                    p.y * Wave(phase, 1.31f),
                    p.z * Wave(phase, 0.77f)) * decay;
                euler += new Vector3(
                    r.x * Wave(phase, 0.91f),
                    r.y * Wave(phase, 1.17f),
                    r.z * Wave(phase, 1.43f)) * decay;
            }

            if (_shakes.Count > 0) _lastActiveTime = now;
            bool process = _shakes.Count > 0 || now - _lastActiveTime <= SettleTime;
            return new ShakeResult
            {
                DoProcessShake = process,
                ShakeLocalPos = _shakes.Count > 0 ? position : Vector3.zero,
                ShakeLocalRot = _shakes.Count > 0 ? Quaternion.Euler(euler) : Quaternion.identity
            };
        }

        private static float Wave(float phase, float factor)
        {
            float x = phase * factor;
            return (float)(Math.Sin(x) * 0.7 + Math.Sin(x * 2.3 + 1.7) * 0.3);
        }
    }
}
