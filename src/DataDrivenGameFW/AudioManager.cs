/*
 * Holds the process-wide XACT audio engine, wave bank and sound bank in static fields. Init either
 * builds them from files or takes them ready-made. GetSoundBank and Update use the fields
 * directly, so Init must come first. Update pumps the engine only while the user's audio setting
 * is on.
 */
using Microsoft.Xna.Framework.Audio;

namespace DataDrivenGameFW
{
    static class AudioManager
    {
        public static AudioEngine s_audioEngine;
        public static WaveBank s_waveBank;
        public static SoundBank s_soundBank;

        public static void Init(string settingsFile, string waveBankFile, string soundbankFile)
        {
            s_audioEngine = new AudioEngine(settingsFile);
            // Both banks are created on the engine, so the engine has to exist first.
            s_waveBank = new WaveBank(s_audioEngine, waveBankFile);
            s_soundBank = new SoundBank(s_audioEngine, soundbankFile);
        }

        public static void Init(AudioEngine audioEngine, WaveBank waveBank, SoundBank soundBank)
        {
            s_audioEngine = audioEngine;
            s_waveBank = waveBank;
            s_soundBank = soundBank;
        }

        public static SoundBank GetSoundBank()
        {
            return s_soundBank;
        }

        public static void Update()
        {
            if (CUserSettings.Audio)
            {
                s_audioEngine.Update();
            }
        }

        /// <summary>
        /// Disposes what Init set, whether or not audio is still on.
        /// </summary>
        public static void Dispose()
        {
            if (s_audioEngine != null)
            {
                // The banks are disposed before the engine they belong to.
                s_soundBank.Dispose();
                s_waveBank.Dispose();
                s_audioEngine.Dispose();
            }
        }
    }
}
