using UnityEngine;

public class BetaActivateOnce : MonoBehaviour
{
	public GameObject ToActivate;

	private bool _once;
	
	// Start is called before the first frame update
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		// Shows the target the first time beta mode is seen; hiding it later does not re-show it.
		if (FarmSceneManager.Singleton && FarmSceneManager.Singleton.BetaMode && !_once)
		{
			ToActivate.SetActive(true);
			_once = true;
		}
	}
}
