// Stand-in for the Steamworks.NET sample component SteamManager (global namespace): Steam never initializes here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized
    {
        get { return false; }
    }
}
