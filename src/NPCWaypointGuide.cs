/*
 * Walks an NPC through a list of waypoints and switches objects on and off at each one. When the
 * player lags too far behind horizontally, the NPC stops and faces the player instead. Update
 * keeps a wait flag with hysteresis between maxAllowedDistance and resumeFollowDistance, plus a
 * minimum wait, and advances along the path only while not waiting. Separate idle and walk models
 * are swapped to show the current state.
 */
using UnityEngine;

[System.Serializable]
public class NPCWaypoint
{
    [Tooltip("The actual Transform location the NPC will walk to.")]
    public Transform point; 
    
    [Tooltip("Drop GameObjects here that you want to turn ON when he reaches this point.")]
    public GameObject[] objectsToActivate;
    
    [Tooltip("Drop GameObjects here that you want to turn OFF when he reaches this point.")]
    public GameObject[] objectsToDeactivate;
}

public class NPCWaypointGuide : MonoBehaviour
{
    [Header("Movement Settings")]
    public float moveSpeed = 3f;
    public float rotationSpeed = 5f;

    [Header("Distance Settings")]
    [Tooltip("If the player gets further than this (horizontal), the NPC stops and waits.")]
    public float maxAllowedDistance = 8f;

    [Tooltip("The NPC resumes walking only after the player comes back within this distance (keep lower than max allowed).")]
    public float resumeFollowDistance = 6f;

    [Tooltip("Seconds the NPC keeps waiting before it can resume, even if the player moves closer.")]
    public float minWaitBeforeResume = 0.6f;

    [Header("Target References")]
    [Tooltip("Optional. If left empty, the NPC will automatically find whatever GameObject is tagged 'Player' at Start, regardless of what script is on it.")]
    public Transform player; 

    [Header("Visual Models")]
    [Tooltip("Active while the NPC is standing still.")]
    public GameObject idleModel;

    [Tooltip("Active while the NPC is walking.")]
    public GameObject walkModel;

    [Tooltip("Set up the NPC's path and trigger events here!")]
    public NPCWaypoint[] waypoints; 

    /// <summary>
    /// Index of the next waypoint. Once it reaches waypoints.Length, the NPC stands idle for good.
    /// </summary>
    private int currentWaypointIndex;
    private bool waitingForPlayer;
    private bool isCurrentlyWalking = true; // so that Start's call writes both models
    /// <summary>
    /// Time.time when the wait began, used to enforce minWaitBeforeResume.
    /// </summary>
    private float waitStartedAt;

    void Start()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        UpdateWalkAnimation(false);
    }

    void Update()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
            else
            {
                return;
            }
        }

        float distance = HorizontalDistance(transform.position, player.position);

        // Hysteresis example with the defaults 8, 6 and 0.6: the player at 9 units starts the
        // wait, and back at 7 the NPC still waits. At 5.5 it resumes, but only once 0.6 seconds
        // have passed since the wait began.
        if (!waitingForPlayer && distance > maxAllowedDistance)
        {
            waitingForPlayer = true;
            waitStartedAt = Time.time;
        }
        else if (waitingForPlayer
                 && distance <= resumeFollowDistance
                 && Time.time - waitStartedAt >= minWaitBeforeResume)
        {
            waitingForPlayer = false;
        }

        if (waitingForPlayer)
        {
            LookAtTarget(player.position);
            UpdateWalkAnimation(false);
            return;
        }

        // --- WAYPOINT FOLLOWING & TRIGGER LOGIC ---
        bool isMoving = waypoints.Length > 0 && currentWaypointIndex < waypoints.Length && waypoints[currentWaypointIndex].point != null;

        if (isMoving)
        {
            NPCWaypoint currentWP = waypoints[currentWaypointIndex];
            Vector3 currentTarget = currentWP.point.position;

            // Movement is full 3D, so the NPC also rises or drops toward the point's height, while
            // arrival below is judged horizontally.
            transform.position = Vector3.MoveTowards(transform.position, currentTarget, moveSpeed * Time.deltaTime);
            LookAtTarget(currentTarget);

            // On arrival the toggles run once and the index advances, so the next frame targets
            // the following waypoint.
            if (HorizontalDistance(transform.position, currentTarget) < 0.2f)
            {
                foreach (GameObject obj in currentWP.objectsToActivate)
                {
                    if (obj != null) obj.SetActive(true);
                }

                foreach (GameObject obj in currentWP.objectsToDeactivate)
                {
                    if (obj != null) obj.SetActive(false);
                }

                currentWaypointIndex++;
            }
        }

        UpdateWalkAnimation(isMoving);
    }

    private static float HorizontalDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    private void UpdateWalkAnimation(bool moving)
    {
        // The early return happens only when both models are assigned, so with one missing, the
        // remaining model is set on every call.
        if (moving == isCurrentlyWalking && idleModel != null && walkModel != null)
        {
            return;
        }

        isCurrentlyWalking = moving;

        if (idleModel != null)
        {
            idleModel.SetActive(!isCurrentlyWalking);
        }

        if (walkModel != null)
        {
            walkModel.SetActive(isCurrentlyWalking);
        }
    }

    private void LookAtTarget(Vector3 targetPos)
    {
        Vector3 direction = targetPos - transform.position;
        direction.y = 0; 
    
        // Skips a zero horizontal direction, which LookRotation cannot use, such as a target
        // straight above or below.
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }
        direction.Normalize();

        Quaternion lookRot = Quaternion.LookRotation(direction);

        // Convert the 'smooth' setting into an actual usable turn speed
        float fixedTurnSpeed = rotationSpeed * 120f * Time.deltaTime;

        // rotationSpeed is scaled to degrees per second: the default 5 gives 600 degrees per
        // second, about 10 degrees per frame at 60 fps.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRot, fixedTurnSpeed);
    }
}
