/*
 * Each frame, this component drives every Animator under the object from the NavMeshAgent on the
 * same object. It sets a two-valued Speed, a Direction taken from the agent's x velocity, and Flip
 * copied from a child CharacterScale if one exists.
 */
using UnityEngine;

public class AnimalWalkingScript : MonoBehaviour
{
    private UnityEngine.AI.NavMeshAgent _agent;
    private Animator[] _animators;
    private CharacterScale _characterScale;
    // Use this for initialization

    void Start()
    {
        _agent = gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>();
        _animators = GetComponentsInChildren<Animator>();
        _characterScale = GetComponentInChildren<CharacterScale>();
        // The agent starts stopped, so other code must clear isStopped before the animators read
        // walking.
        _agent.isStopped = true;
    }

    // Update is called once per frame
    void Update()
    {
        foreach (Animator animator in _animators)
        {
            // Speed is 0 only when the agent is stopped and also has zero velocity, so a stopped
            // agent that is still sliding reads as 1.
            animator.SetFloat("Speed", _agent.isStopped && _agent.velocity.magnitude <= 0 ? 0 : 1);
            animator.SetFloat("Direction", _agent.velocity.x);
            if (_characterScale != null)
            {
                animator.SetBool("Flip", _characterScale.flip);
            }
        }
    }
}
