/*
 * Holds the enemy's chase and noise sound events, reachable through Instance once Awake has run.
 */
using FMODUnity;
using UnityEngine;

public class FMODEvents : MonoBehaviour
{
    public static FMODEvents Instance { get; private set; }

    public EventReference enemyChaseStarted;
    public EventReference enemyNoiseHeard;

    void Awake()
    {
        Instance = this;
    }
}
