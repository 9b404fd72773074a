// Stand-in for Steamworks.NET (Steamworks): Steam is not running here, so every call answers so (no init, no user, no ownership, no stats).
namespace Steamworks
{
    /// <summary>
    /// Unlike Steamworks.NET, the id here is private, with no conversion or comparison operators.
    /// </summary>
    public struct AppId_t
    {
        private readonly uint id;

        public AppId_t(uint value)
        {
            id = value;
        }
    }

    /// <summary>
    /// The number is private too; Steamworks.NET keeps it in a public field.
    /// </summary>
    public struct CSteamID
    {
        private readonly ulong id;

        public CSteamID(ulong value)
        {
            id = value;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t appId)
        {
            return false;
        }

        public static bool Init()
        {
            return false;
        }

        public static void Shutdown()
        {
        }
    }

    public static class SteamApps
    {
        public static bool BIsSubscribedApp(AppId_t appId)
        {
            return false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(0);
        }
    }

    public static class SteamUtils
    {
        public static bool IsSteamInBigPictureMode()
        {
            return false;
        }
    }

    public static class SteamUserStats
    {
        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = false;
            return false;
        }

        public static bool SetAchievement(string name)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }
}
