// Stand-in for Unity's UnityEngine.Audio.AudioMixer: the game plays sound through FMOD, so the mixer is an inert asset.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
