/*
 * On the server, a coroutine started by OnStartServer rescans every frame for the nearest
 * target-mask collider inside the view cone. Clearing closestTarget first leaves it null in any
 * frame with nothing in view.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class EnemyFOV : NetworkBehaviour
{
    [SerializeField] private float viewRadius = 8f;
    [SerializeField] private float viewAngle = 120f;
    [SerializeField] private LayerMask targetMask;

    public Transform closestTarget;

    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(FindClosestTarget());
    }

    // Every frame, the nearest target within the view radius and half the view angle of the facing
    [Server]
    private IEnumerator FindClosestTarget()
    {
        while (true)
        {
            closestTarget = null;
            foreach (Collider target in Physics.OverlapSphere(transform.position, viewRadius, targetMask))
            {
                Vector3 direction = target.transform.position - transform.position;
                // The angle is measured from the facing, so with 120° a target 60° off counts and
                // one 61° off does not; the nearer of two candidates wins.
                if (Vector3.Angle(transform.forward, direction) <= viewAngle / 2 && (closestTarget == null || direction.magnitude < Vector3.Distance(closestTarget.position, transform.position)))
                    closestTarget = target.transform;
            }
            yield return null;
        }
    }
}
