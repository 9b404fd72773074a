/*
 * Keeps a set of images tinted to follow one base image. Start caches each target's own colour,
 * and LateUpdate multiplies the base colour by it, so targets keep their tint relative to the
 * base.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchColor : MonoBehaviour
{
	public Image					Base;
	public Image[]					CopyTo;
	public bool						IgnoreBaseColor = false;

	/// <summary>
	/// Parallel to CopyTo by index, so CopyTo must not be resized after Start.
	/// </summary>
	public Color[]					_baseColors;

    void Start ()
	{
		_baseColors = new Color[CopyTo.Length];
		for (int i = 0; i < _baseColors.Length; i++)
		{
			_baseColors[i] = CopyTo[i].color;
		}
	}

	void LateUpdate()
    {
		if (Base != null && CopyTo != null)
		{
			for (int i = 0; i < CopyTo.Length; i++)
			{
				Image target = CopyTo[i];

				if (target != null)
				{
					// For example, a base of (0.5,1,1,1) times a cached (1,0.8,1,1) gives
					// (0.5,0.8,1,1).
					if (!IgnoreBaseColor)
						target.color = Base.color * _baseColors[i];
					target.canvasRenderer.SetColor(Base.canvasRenderer.GetColor());
				}
			}
		}
    }
}
