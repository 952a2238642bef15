/*
 * Holds a music entry read from the Name and Song attributes of an XML element, and plays or stops
 * the cue with that song name from the audio manager's sound bank. Each PlaySong fetches a new cue
 * and keeps only that latest one, so StopSong acts only on it.
 */
using System.Xml;
using Microsoft.Xna.Framework.Audio;

namespace DataDrivenGameFW 
{
    public class MusicEffect
    {
        private string m_name = null;
        private string m_songName = null;
        private Cue m_cue = null;

        public MusicEffect(XmlElement element)
        {
            m_name = element.GetAttribute( "Name" );
            m_songName = element.GetAttribute( "Song" );
        }

        public string Name
        {
            get { return m_name; }
        }

        public string SongName
        {
            get { return m_songName; }
        }

        public void PlaySong()
        {
            m_cue = AudioManager.GetSoundBank().GetCue( m_songName );
            m_cue.Play();
        }

        public void StopSong()
        {
            // Stops the cue that PlaySong started; before any PlaySong there is none to stop.
            if (m_cue != null)
                m_cue.Stop(AudioStopOptions.AsAuthored);
        }
    }
}
