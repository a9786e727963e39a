/*
 * Stores a heard noise position, then passes it to the EnemyAI on the same object.
 */
using Mirror;
using UnityEngine;

public class EnemyNoiseListener : NetworkBehaviour
{
    public Vector3 lastHeardPosition;

    [Server]
    public void HearNoise(Vector3 noisePosition)
    {
        lastHeardPosition = noisePosition;
        GetComponent<EnemyAI>().HandleNoiseDetected(noisePosition);
    }
}
