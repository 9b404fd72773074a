using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// A punch plays the shake and frees fruits by making their rigidbodies non-kinematic and
/// unparenting them; not tied to entity state.
/// </summary>
public class BushScript : MonoBehaviour {

    public List<GameObject> fruits;    //List of fruits to be spawned if bush supports them.
    public Animator anim;              //Cashed version of gameobject animator.
    public bool fruited;       //Regulates whether or not fruits are dropped from this bush.
    public bool dropAll;       //Defines whether one or all potential berries are dropped on punch.

    //Used within the update loop
    public bool testFuction = false;

    int i;   //Iterator value

    // Use this for initialization
    void Start () {
        // Replaces any inspector-assigned animator with the one on this object.
        anim = GetComponent<Animator>();    //Adds the gameobject animator to cashed version.
	}
	
	// Update is called once per frame
	void Update () {
        //Used within the update loop
        if(testFuction)
        {
            BushPunch();
        }
    }

    public void BushPunch()
    {
        // Cleared first so one set of testFuction causes one punch.
        testFuction = false;    //Resets the test fuction bool.

        anim.Play("AllDemBushes");   //Plays the animation within the gameobject animator named "AllDemBushes".

        //If the bush supports fruits, the fruits are sent flying
        if(fruited)
        {
            //Unique drop 1
            if(dropAll == false && fruits.Count > 0)
            {
                // One fruit per punch, taken from the end; an empty list drops nothing.
                i = fruits.Count;   //Determines the amount of entries in the fruits list and places it in i.

                //i-1 points to the last place in the list/array.
                fruits[i-1].GetComponent<Rigidbody>().isKinematic = false;                 //Enables the regdidbody of the last entry. This allows the fruit to fall.
                fruits[i - 1].gameObject.transform.parent = null;                          //Removes the last entry from the cashed bush as a parent.
                fruits.RemoveAt(i - 1);                                                    //Removes the fruit from the list/array.
            }

            //Mass drop all the fruits
            if (dropAll == true)
            {
                foreach (GameObject fruit in fruits)
                {
                    fruit.GetComponent<Rigidbody>().isKinematic = false;                 //Enables the regdidbody. This allows the fruit to fall.
                    fruit.transform.parent = null;                                       //Removes each fruit from the cashed bush as a parent.
                }
                // Cleared after the loop, since removing inside foreach would throw; later punches
                // drop nothing.
                fruits.Clear();                                                          //Clears array/list.
            }
        }
    }
}
