/*
 * Makes a coin wander inside a zone. It picks a random point in the zone, turns to face it and
 * moves there at a randomized speed, then picks again. It is put back inside the zone if its
 * height leaves the range -5 to 10. Zone must be set before Start, which computes the half-extents
 * that every random point uses.
 */
using UnityEngine;

public class GoldenCoin : MonoBehaviour
{
    [Tooltip("The swim speed")]
    public float MoveSpeed = 0.0f;
    /// <summary>
    /// Starting at -1 makes the first Swim call choose a target at once.
    /// </summary>
    float nextActionTime = -1;
    float randomizedSpeed = 0;
    Vector3 targetPosition;
    [HideInInspector]
    public Transform Zone;
    Vector2 ZoneSize;

    // Start is called before the first frame update
    void Start()
    {
        // This is half the zone's X and Z scale less a 10-unit margin. For example, a scale of 100
        // gives points from -40 to 40.
        ZoneSize.x = Zone.localScale.x / 2 - 10f;
        ZoneSize.y = Zone.localScale.z / 2 - 10f;
    }

    void FixedUpdate()
    {
        // A MoveSpeed of 0 keeps the coin still, and only the height check runs.
        if (MoveSpeed > 0)
            Swim();

        if (transform.position.y < -5 || transform.position.y > 10)
        {
            var randomX = Random.Range(-ZoneSize.x, ZoneSize.x);
            var randomZ = Random.Range(-ZoneSize.y, ZoneSize.y);
            transform.position = Zone.position + new Vector3(randomX, 2f, randomZ);
        }
    }

    void Swim()
    {
        if (Time.fixedTime >= nextActionTime)
        {
            randomizedSpeed = MoveSpeed * Random.Range(0.5f, 2f);
            var randomX = Random.Range(-ZoneSize.x, ZoneSize.x);
            var randomZ = Random.Range(-ZoneSize.y, ZoneSize.y);

            targetPosition = Zone.position + new Vector3(randomX, 0.5f, randomZ);
            transform.rotation = Quaternion.LookRotation(targetPosition - transform.position, Vector3.up);

            //Set the action duration
            var delay = Vector3.Distance(transform.position, targetPosition) / randomizedSpeed;
            // The leg ends after distance divided by speed. For example, 12 units at speed 4 gives
            // 3 seconds, after which a new target is chosen.
            nextActionTime = Time.fixedTime + delay;
        }
        else
        {
            var forward = randomizedSpeed * transform.forward * Time.fixedDeltaTime;

            // Snapping onto the target avoids overshooting it. Setting nextActionTime to now makes
            // the next step choose a new target.
            if (forward.magnitude <= Vector3.Distance(transform.position, targetPosition))
            {
                transform.position += forward;
            }
            else
            {
                transform.position = targetPosition;
                nextActionTime = Time.fixedTime;
            }

        }
    }

    private void OnDrawGizmos()
    {
        Debug.DrawLine(transform.position, targetPosition, Color.red);
    }


}
