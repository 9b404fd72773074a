using UnityEngine;
using UnityEngine.UI;
using SocialSimulator.Data;

/// <summary>
/// Holds the parts of one hair colour choice; other scripts use these fields.
/// </summary>
public class HairColorOption : MonoBehaviour
{
	public Button SelectButton;
	public GameObject ActiveColor;
	public GameObject Text;
	public InkType Ink;

	// Use this for initialization
	void Start ()
	{
		
	}

	// Update is called once per frame
	void Update ()
	{
		
	}
}
