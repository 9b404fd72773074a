/*
 * At start, builds a checkerboard texture with one pixel per square and puts it on this object's
 * renderer material.
 */
using UnityEngine;

public class CheckBoard : MonoBehaviour
{
    public Texture2D mainTexture;
    public int mainTexWidth;
    public int mainTexHeight;
    // Start is called before the first frame update
    void Start()
    {
        mainTexture = new Texture2D(mainTexWidth, mainTexHeight);
        for (int i = 0; i < mainTexWidth; i++)
        {
            for (int j = 0; j < mainTexHeight; j++)
            {
                // Parity picks the color: (0,0) is white, while (1,0) and (0,1) are black.
                if ((i + j) % 2 == 1)
                {
                    mainTexture.SetPixel(i, j, Color.black);
                }
                else
                {
                    mainTexture.SetPixel(i, j, Color.white);
                }
            }
        }
        mainTexture.Apply();
        GetComponent<Renderer>().material.mainTexture = mainTexture;
        mainTexture.wrapMode = TextureWrapMode.Repeat;
        // Point filtering and Repeat wrap keep the squares sharp and tile the pattern when it is
        // scaled.
        mainTexture.filterMode = FilterMode.Point;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
