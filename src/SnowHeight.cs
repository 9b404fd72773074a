/*
 * Drives a snow level from GameData.Instance.SnowAmount each frame by lerping between Min and Max.
 * With a Renderer set, the value goes to the material's _UpVector through a property block;
 * otherwise it becomes the object's local Y. For example, Min 0, Max 2 and SnowAmount 0.25 give
 * 0.5.
 */
using UnityEngine;

public class SnowHeight : MonoBehaviour
{
    public float Min;
    public float Max;

    public Renderer Renderer;

    private bool _init;
    private MaterialPropertyBlock _materialPropertyBlock;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (GameData.Instance)
        {
            if (Renderer)
            {
                // The block is read from the renderer once and reused, so each frame only
                // _UpVector is overwritten.
                if (!_init)
                {
                    _materialPropertyBlock = new MaterialPropertyBlock();
                    Renderer.GetPropertyBlock(_materialPropertyBlock);
                    _init = true;
                }
                _materialPropertyBlock.SetFloat("_UpVector", Mathf.Lerp(Min, Max, GameData.Instance.SnowAmount));
                Renderer.SetPropertyBlock(_materialPropertyBlock);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Lerp(Min, Max, GameData.Instance.SnowAmount), transform.localPosition.z);
            }
        }
    }
}
