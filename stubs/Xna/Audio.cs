// Stand-in for the Microsoft XNA Framework 1.0: XACT audio (no file is read, no sound is made).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>How a cue stops.</summary>
    public enum AudioStopOptions { AsAuthored = 0, Immediate = 1 }

    /// <summary>
    /// The audio engine; it keeps the volume of each category by name.
    /// </summary>
    public class AudioEngine : IDisposable
    {
        internal Dictionary<string, float> m_Volumes = new Dictionary<string, float>();

        public AudioEngine(string settingsFile) { }

        public void Update() { }
        public AudioCategory GetCategory(string name) { return new AudioCategory(this, name); }
        public void Dispose() { }
    }

    /// <summary>
    /// A sound category of an engine; its volume is stored in the engine (1 until set).
    /// </summary>
    public struct AudioCategory
    {
        private AudioEngine m_Engine;
        private string m_Name;

        internal AudioCategory(AudioEngine engine, string name) { m_Engine = engine; m_Name = name; }

        public float Volume { get { float volume; return m_Engine.m_Volumes.TryGetValue(m_Name, out volume) ? volume : 1.0f; } }

        public void SetVolume(float volume) { m_Engine.m_Volumes[m_Name] = volume; }
    }

    /// <summary>A wave bank.</summary>
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { }

        public void Dispose() { }
    }

    /// <summary>
    /// A sound bank: gives cues by name.
    /// </summary>
    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }

        /// <summary>A new cue each call.</summary>
        public Cue GetCue(string name) { return new Cue(name); }
        public void PlayCue(string name) { GetCue(name).Play(); }
        public void Dispose() { }
    }

    /// <summary>
    /// A sound; plays (silently) from Play until Stop.
    /// </summary>
    public class Cue
    {
        private string m_Name;
        private bool m_bPlaying;

        internal Cue(string name) { m_Name = name; }

        public string Name { get { return m_Name; } }
        public bool IsPlaying { get { return m_bPlaying; } }

        public void Play() { m_bPlaying = true; }
        public void Stop(AudioStopOptions options) { m_bPlaying = false; }
    }
}
