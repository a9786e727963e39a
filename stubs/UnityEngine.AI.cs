// Stand-in for Unity's navigation: one walkable rectangle; an agent walks straight to its destination.
using System;

namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public float speed;
    public float height = 2;
    private Vector3 _destination;

    public bool hasPath { get; private set; }
    public float remainingDistance => hasPath ? Vector3.Distance(transform.position, _destination) : 0;

    public bool SetDestination(Vector3 target)
    {
        _destination = target;
        return hasPath = NavMesh.SamplePosition(target, out _, 0, NavMesh.AllAreas);
    }

    public void ResetPath() => hasPath = false;

    internal void Move(float deltaTime)
    {
        Vector3 way = _destination - transform.position;
        float distance = way.magnitude;
        if (!enabled || !hasPath || distance == 0)
            return;
        transform.forward = way * (1 / distance);
        transform.position += way * Math.Min(1, speed * deltaTime / distance);
    }
}

public struct NavMeshHit
{
    public Vector3 position;
}

public static class NavMesh
{
    public const int AllAreas = -1;
    public static Vector3 walkableMin, walkableMax;

    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit.position = new Vector3(Math.Clamp(sourcePosition.x, walkableMin.x, walkableMax.x), sourcePosition.y, Math.Clamp(sourcePosition.z, walkableMin.z, walkableMax.z));
        return Vector3.Distance(sourcePosition, hit.position) <= maxDistance;
    }
}
