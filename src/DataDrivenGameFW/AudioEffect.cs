using Microsoft.Xna.Framework.Audio;
using System.Xml;

namespace DataDrivenGameFW
{
    /// <summary>
    /// A named sound read from XML. The Sample attribute names the cue and is empty when absent.
    /// </summary>
    public class AudioEffect
    {
        public AudioEffect(XmlElement element)
        {
            m_name = element.Name;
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

        /// <summary>
        /// Each call fetches a new Cue, so overlapping plays run independently.
        /// </summary>
        public void PlayEffect()
        {
            Cue cue = AudioManager.GetSoundBank().GetCue(m_sampleName);
            cue.Play();
        }

        public void StopEffect()
        {
            Cue cue = AudioManager.GetSoundBank().GetCue(m_sampleName);
            cue.Stop(AudioStopOptions.Immediate);
        }
    }
}
