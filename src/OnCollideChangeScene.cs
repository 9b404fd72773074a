using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads another scene when the player is inside this object's unit cube, unless placement mode is
/// active or a scene change is under way.
/// </summary>
public class OnCollideChangeScene : MonoBehaviour
{
	public string newScene;
	public string newLocation;
	public Transform WalkTo;
	public Transform SpawnPoint;
	public Transform WalkingTo;
	public Facing SpawnFacing;
	public bool MenuOpen;

	private GameObject _player;

	// Start is called before the first frame update
	private void Start()
	{
		_player = GameObject.Find("Player");
	}

	// Update is called once per frame
	private void Update()
	{
		// Working in local space lets the trigger volume follow this object's scale and rotation:
		// ±0.5 on each axis.
		Vector3 localPoint = transform.InverseTransformPoint(_player.transform.position);

		if (localPoint.x < 0.5 && localPoint.x > -0.5 && localPoint.y < 0.5 && localPoint.y > -0.5 && localPoint.z < 0.5 && localPoint.z > -0.5 && GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT && !GameData.Instance.UnloadingScene)
		{
			if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running)
			{
				// MenuOpen keeps the dialog from reopening every frame while the player stays
				// inside the volume.
				if (!MenuOpen)
				{
					MenuOpen = true;
					// Time is frozen while the leave prompt is open; either answer restores it.
					Time.timeScale = 0;
					GameData.Instance.OpenYesNoDialog(GameData.GetLocalizedUIString("Bake Off - Leave Alert"), (yes, cancel) =>
					{
						GameData.Instance.MenuOpen = false;
						if (yes)
						{
							GameData.Instance.ReturnBakeOffItems();
							GameData.Instance.BakeOffData.Running = false;
							GameData.Instance.BakeOffData.CutscenePlayed = true;
							GameData.Instance.BakeOffData.Finished = true;
							Time.timeScale = GameData.Instance.SpeedMultiplier;
							// For scene names of the form "a:b", the arrival location becomes
							// "b:0".
							if (GameData.Instance._atlas.CurrentScene.Contains(":"))
							{
								GameData.Instance.LoadScene(newScene, GameData.Instance._atlas.CurrentScene.Split(':')[1] + ":0", null, () => { MenuOpen = false; });
							}
							else
							{
								GameData.Instance.LoadScene(newScene, newLocation, this);
							}
						}
						else
						{
							// Declining the prompt moves the player back to the contest counter.
							Time.timeScale = GameData.Instance.SpeedMultiplier;
							GameData.Instance.LoadScene("Section_04_ForestField", "02_Contestant_Counter_01");
						}
					}, true);
				}
			}
			else
			{
				if (GameData.Instance._atlas.CurrentScene.Contains(":"))
				{
					GameData.Instance.LoadScene(newScene, GameData.Instance._atlas.CurrentScene.Split(':')[1] + ":0", this);
				}
				else
				{
					GameData.Instance.LoadScene(newScene, newLocation, this);
				}
			}
		}
	}
}
