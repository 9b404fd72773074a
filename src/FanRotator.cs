using UnityEngine;

public class FanRotator : MonoBehaviour {

	public float speed = 90;

	private Transform thisTransform;
	
	// Use this for initialization
	void Start () {
		thisTransform = GetComponent<Transform>();
	}
	
	// Update is called once per frame
	void Update () {
		// Spins about the local Y axis at speed degrees per second, independent of frame rate.
		thisTransform.Rotate(0, speed * Time.deltaTime, 0, Space.Self);
	}
}
