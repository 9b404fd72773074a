// Stand-in for Unity's UnityEngine.TextAsset and AudioSource: the text is held; audio is played through FMOD, so the source is inert.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text ?? "";
        }

        public string text { get; }
    }

    public sealed class AudioSource : Behaviour
    {
    }
}
