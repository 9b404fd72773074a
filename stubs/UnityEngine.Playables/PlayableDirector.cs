// Stand-in for Unity's UnityEngine.Playables.PlayableDirector and PlayState: no timeline runs, so the director stays paused.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0
    }

    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; internal set; } = PlayState.Paused;

        public void Play()
        {
        }
    }
}
