using UnityEngine;
/// <summary>
/// Falls freely until it rests on a "Finish"-tagged object, then freezes and becomes a trigger so
/// it no longer blocks.
/// </summary>
public class FruitScript : MonoBehaviour {

    Rigidbody rb;                       //Cashed version of rigidbody.
    SphereCollider sCol;                //Used to change colider type from sphere to trigger.


	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody>();
        sCol = GetComponent<SphereCollider>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    //Checks collider interactions while active.
    void OnCollisionStay( Collision other)
    {
        //if the fruits has a collider tag of "Finish"
        if (other.gameObject.tag == "Finish")
        {
            rb.isKinematic = true;      //Stops its physics simulation.
            sCol.isTrigger = true;      //Switches spherecollider to act as a trigger.
        }
        
    }
}
