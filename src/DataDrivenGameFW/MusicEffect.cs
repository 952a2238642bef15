using System.Xml;
using Microsoft.Xna.Framework.Audio;

namespace DataDrivenGameFW 
{
    /// <summary>
    /// Binds a name to a song cue read from the Name and Song attributes of an XML element.
    /// </summary>
    public class MusicEffect
    {
        private string m_name = null;
        private string m_songName = null;

        public MusicEffect(XmlElement element)
        {
            // A missing attribute yields an empty string from GetAttribute.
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
            AudioManager.GetSoundBank().PlayCue( m_songName );
        }

        public void StopSong()
        {

            // GetCue returns a fresh cue, so stopping it does not stop the cue started by PlayCue.
            AudioManager.GetSoundBank().GetCue( m_songName ).Stop(AudioStopOptions.AsAuthored);
        }
    }
}
