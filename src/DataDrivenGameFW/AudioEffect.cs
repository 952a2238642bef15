/*
 * Wraps one named sound read from an XML element. The element's tag gives the effect name, and its
 * Sample attribute names the cue played through AudioManager's sound bank.
 */
using Microsoft.Xna.Framework.Audio;
using System.Xml;

namespace DataDrivenGameFW
{
    public class AudioEffect
    {
        public AudioEffect(XmlElement element)
        {
            m_name = element.Name;
            // GetAttribute returns an empty string when Sample is absent, so a missing attribute
            // is not caught here.
            m_sampleName = element.GetAttribute("Sample");
        }

        private string m_name;

        public string Name
        {
            get { return m_name; }
        }

        private string m_sampleName;

        public string SampleName
        {
            get { return m_sampleName; }
        }

        private Cue m_cue;

        /// <summary>
        /// Each call fetches a new Cue, so overlapping plays run independently; StopEffect stops
        /// the latest.
        /// </summary>
        public void PlayEffect()
        {
            m_cue = AudioManager.GetSoundBank().GetCue(m_sampleName);
            m_cue.Play();
        }

        public void StopEffect()
        {
            // Before the first PlayEffect there is no cue, so this call does nothing.
            if (m_cue != null)
                m_cue.Stop(AudioStopOptions.Immediate);
        }
    }
}
