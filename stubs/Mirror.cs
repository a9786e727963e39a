// Stand-in for Mirror. One process is the host: an RPC or a command runs in place.
using System;
using UnityEngine;

namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer { get; internal set; }

    public virtual void OnStartServer() { }
}

public static class NetworkServer
{
    public static void Spawn(GameObject obj)
    {
        foreach (NetworkBehaviour behaviour in obj.transform.GetComponentsInChildren<NetworkBehaviour>())
        {
            behaviour.isServer = true;
            behaviour.OnStartServer();
        }
    }
}

public class SyncVarAttribute : Attribute
{
    public string hook;
}

/// <summary>
/// Unlike Mirror, this adds no server-only check.
/// </summary>
public class ServerAttribute : Attribute { }

public class ClientRpcAttribute : Attribute { }

public class CommandAttribute : Attribute
{
    public bool requiresAuthority;
}
