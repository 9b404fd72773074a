// Stand-in for Unity's UnityEngine.AI.NavMeshAgent: each Update walks the transform straight to the destination at `speed` (scaled time).
using System.Collections.Generic;

namespace UnityEngine.AI
{
    // The agent's own point is on the ground, baseOffset below its transform. Paths are computed at once
    // (pathPending is always false) and always complete. Arriving within stoppingDistance ends the path;
    // velocity written by a caller moves the agent while it is not walking a path. Agents that stand keep
    // their radius (the engine's default, 0.5) apart, as the engine's avoidance keeps them.
    // Unity's NavMeshAgent is a Behaviour; this one is a MonoBehaviour so that the stand-in player loop runs its Update.
    public class NavMeshAgent : MonoBehaviour
    {
        private Vector3 target;
        private bool hasTarget;
        private bool walking;
        private float remaining;
        private Vector3 currentVelocity;
        private bool velocityWritten;
        private const float Radius = 0.5f;
        private Vector3 aside;
        private float turn;
        private static int enablings;
        private static readonly List<NavMeshAgent> enabledAgents = new List<NavMeshAgent>();

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool isStopped { get; set; }

        public bool hasPath
        {
            get { return walking; }
        }

        public bool pathPending
        {
            get { return false; }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return NavMeshPathStatus.PathComplete; }
        }

        public float remainingDistance
        {
            get { return remaining; }
        }

        public Vector3 destination
        {
            get { return hasTarget ? target : Position; }
            set { SetDestination(value); }
        }

        public Vector3 velocity
        {
            get { return currentVelocity; }
            set
            {
                currentVelocity = value;
                velocityWritten = true;
            }
        }

        public Vector3 desiredVelocity
        {
            get { return walking && !isStopped ? (target - Position).normalized * speed : Vector3.zero; }
        }

        private Vector3 Position
        {
            get { return transform.position - Vector3.up * baseOffset; }
        }

        // As in Unity, an agent that is not active and enabled cannot be given a destination.
        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            this.target = target;
            hasTarget = true;
            walking = true;
            remaining = Vector3.Distance(Position, target);
            return true;
        }

        public void ResetPath()
        {
            hasTarget = false;
            walking = false;
            remaining = 0f;
        }

        // The transform is put at the given point and the path is dropped.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            aside = Vector3.zero;
            hasTarget = false;
            walking = false;
            remaining = 0f;
            currentVelocity = Vector3.zero;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.SetStraight(Position, targetPosition);
            return true;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (walking && !isStopped)
            {
                velocityWritten = false;
                Vector3 toTarget = target - Position;
                float distance = toTarget.magnitude;
                float step = speed * dt;
                if (distance - step <= stoppingDistance)
                {
                    // Arrived: with no stopping distance the agent stands on the destination.
                    float stopAt = Mathf.Min(stoppingDistance, distance);
                    if (distance > 0f)
                    {
                        transform.position += toTarget * ((distance - stopAt) / distance);
                    }
                    remaining = stopAt;
                    walking = false;
                    currentVelocity = Vector3.zero;
                }
                else
                {
                    Vector3 direction = toTarget / distance;
                    transform.position += direction * step;
                    remaining = distance - step;
                    currentVelocity = direction * speed;
                }
                aside = Vector3.zero;
                return;
            }
            if (velocityWritten)
            {
                // The agent stops at the edge of an obstacle's carved box.
                if (currentVelocity != Vector3.zero && !NavMeshObstacle.Carves(Position + currentVelocity * dt))
                {
                    transform.position += currentVelocity * dt;
                }
                velocityWritten = false;
            }
            else
            {
                currentVelocity = Vector3.zero;
            }
            if (currentVelocity == Vector3.zero)
            {
                KeepApart();
            }
            else
            {
                aside = Vector3.zero;
            }
            if (walking)
            {
                remaining = Vector3.Distance(Position, target);
            }
        }

        // A standing agent within two radii of another that stands (both arrived at one spot, or were
        // placed there) steps straight away from it by half the overlap, as the other does, until they
        // touch; from one spot each steps its own way (its own since it was enabled), so a gathering
        // stands round its spot. It stays within its radius of where it stopped, so it still stands
        // where it was going: one that has stepped as far as that stays where it is (a crowd may
        // overlap a little).
        private void KeepApart()
        {
            Vector3 moved = aside;
            foreach (NavMeshAgent other in enabledAgents)
            {
                Vector3 apart = Position - other.Position;
                apart.y = 0f;
                if (other != this && !(other.walking && !other.isStopped) && other.currentVelocity == Vector3.zero && apart.magnitude < 2f * Radius - 0.01f)
                {
                    Vector3 away = apart.magnitude > 0.01f ? apart.normalized : new Vector3(Mathf.Cos(turn), 0f, Mathf.Sin(turn));
                    moved += away * (Radius - apart.magnitude / 2f);
                }
            }
            if (moved.magnitude > Radius - 0.01f)
            {
                moved = aside.magnitude < Radius - 0.02f ? moved.normalized * (Radius - 0.01f) : aside;
            }
            transform.position += moved - aside;
            aside = moved;
        }

        private void OnEnable()
        {
            aside = Vector3.zero;
            turn = enablings++ * 2.4f;
            enabledAgents.Add(this);
        }

        private void OnDisable()
        {
            enabledAgents.Remove(this);
            hasTarget = false;
            walking = false;
            remaining = 0f;
            currentVelocity = Vector3.zero;
        }
    }
}
