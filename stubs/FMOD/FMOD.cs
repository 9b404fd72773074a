// Stand-in for FMOD's core API (namespace FMOD): result codes and 3D attributes; FMOD is a sound device, nothing is heard here.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE
    }

    // The position a sound is placed at is not kept: there is no listener to hear it.
    public struct ATTRIBUTES_3D
    {
    }

    // Named only by a `using Debug = FMOD.Debug;` alias in src.
    public struct Debug
    {
    }
}
