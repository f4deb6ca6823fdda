// Stand-in for the Unity engine (UnityEngine): AudioSource and AudioClip; nothing is heard, the source only keeps its state. Not the real engine.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        AudioClip oneShotClip;
        float oneShotVolume;

        /// <summary>True from Play until Stop.</summary>
        public bool isPlaying => playing;

        public void Play()
        {
            playing = true;
        }

        /// <summary>Stops the source and the one-shot it was playing.</summary>
        public void Stop()
        {
            playing = false;
            oneShotClip = null;
        }

        /// <summary>Plays the clip once over whatever the source plays (the latest one is kept); a null clip plays nothing.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            if (clip == null)
                return;
            oneShotClip = clip;
            oneShotVolume = volumeScale;
        }
    }
}
