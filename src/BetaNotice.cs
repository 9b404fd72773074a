/*
 * Accepting hides this notice's own object and quitting calls Application.Quit. Both play the
 * select sound first.
 */
using UnityEngine;
using UnityEngine.UI;

public class BetaNotice : MonoBehaviour
{
	public Button Accept;
	public Button Quit;
	
	// Start is called before the first frame update
	private void Start()
	{
		Accept.onClick.AddListener(() =>
		{
			SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
			gameObject.SetActive(false);
		});

		Quit.onClick.AddListener(() =>
		{
			SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
			Application.Quit();
		});
	}
}
