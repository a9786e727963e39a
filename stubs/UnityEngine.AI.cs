// Stand-in for Unity's navigation: one walkable rectangle; an agent walks straight to the walkable point nearest its destination, from the next frame.
using System;

namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public float speed;
    public float height = 2;

    public bool hasPath { get; private set; }
    public bool pathPending { get; private set; }
    public Vector3 pathEndPosition { get; private set; }
    public float remainingDistance => hasPath && !pathPending ? Vector3.Distance(transform.position, pathEndPosition) : 0;

    public bool SetDestination(Vector3 target)
    {
        pathPending = hasPath = NavMesh.SamplePosition(target, out NavMeshHit hit, height, NavMesh.AllAreas);
        pathEndPosition = hit.position;
        return hasPath;
    }

    public void ResetPath() => hasPath = false;

    internal void Move(float deltaTime)
    {
        pathPending = false;
        Vector3 way = pathEndPosition - transform.position;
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

    /// <summary>
    /// The areaMask is ignored here and one rectangle is the only walkable surface; Unity's
    /// SamplePosition filters by area and samples the baked NavMesh.
    /// </summary>
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit.position = new Vector3(Math.Clamp(sourcePosition.x, walkableMin.x, walkableMax.x), sourcePosition.y, Math.Clamp(sourcePosition.z, walkableMin.z, walkableMax.z));
        return Vector3.Distance(sourcePosition, hit.position) <= maxDistance;
    }
}
