using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// If the window is not an exact 16:9 multiple, switches to the last listed exact 16:9 mode that
/// fits the display.
/// </summary>
public class SetResolution : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // variables
        var currentDisplay = Screen.mainWindowDisplayInfo;
        int currentWidth = Screen.width;
        int currentHeight = Screen.height;

        // Check if current resolution is supported
        if (currentWidth % 16 != 0 || currentHeight % 9 != 0 || currentWidth / 16 != currentHeight / 9)
        {
            // Current resolution is not supported, loop through supported resolutions to find highest compatible with monitor
            Resolution[] resolutions = Screen.resolutions;
            List<Tuple<int, int>> supportedResolutions = new List<Tuple<int, int>>();

            foreach (var resolution in resolutions)
            {
                if (resolution.width % 16 == 0 && resolution.height % 9 == 0 &&
                    resolution.width / 16 == resolution.height / 9 &&
                    currentDisplay.width >= resolution.width &&
                    currentDisplay.height >= resolution.height)
                {
                    Tuple<int, int> resolutionTuple = new Tuple<int, int>(resolution.width, resolution.height);
                    // Tuple compares by value, so duplicate modes, such as the same size at
                    // different refresh rates, are added once.
                    if (!supportedResolutions.Contains(resolutionTuple))
                    {
                        supportedResolutions.Add(resolutionTuple);
                    }
                }
            }

            // Set the largest supported resolution for the current display
            if (supportedResolutions.Count == 0)
            {
                // Fallback to a default resolution if no compatible resolutions are found
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            }
            else
            {
                // The last entry is taken as the largest, which depends on the order of
                // Screen.resolutions.
                Screen.SetResolution(supportedResolutions[supportedResolutions.Count - 1].Item1, supportedResolutions[supportedResolutions.Count - 1].Item2, FullScreenMode.FullScreenWindow);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
