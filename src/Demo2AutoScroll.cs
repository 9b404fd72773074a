/*
 * Shows the child objects one at a time in an endless loop, each for an equal share of totalTime,
 * after hiding them all and moving them to this object's origin.
 */
using UnityEngine;
using System.Collections;


	public class Demo2AutoScroll : MonoBehaviour
	{
        private Transform[] children;
        public float totalTime;
        public GameObject sceneDescription;

        /// Use this for initialization
        private void Start ()
        {
            sceneDescription.SetActive( false );
            Camera.main.fieldOfView = 60;
            children = GetComponentsInChildren<Transform>();
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].gameObject != gameObject)
                {
                    children[i].gameObject.SetActive(false);
                    children[i].localPosition = Vector3.zero;
                }
            }
            // The array also holds this object's own transform, so with four children and
            // totalTime 10 each child shows for 2 seconds.
            totalTime /= children.Length;
            StartCoroutine(ScrollElements());
        }
        private IEnumerator ScrollElements()
        {
            int i = 0;
            while (true)
            {
                // This object's own entry is skipped without waiting, so only children are
                // toggled.
                if (children[i].gameObject == gameObject)
                {
                    i = (i + 1)%children.Length;
                    continue;
                }
                children[i].gameObject.SetActive( true );
                yield return new WaitForSeconds( totalTime );
                children[i].gameObject.SetActive( false );
                i = (i + 1)%children.Length;
            }
        }
	}
