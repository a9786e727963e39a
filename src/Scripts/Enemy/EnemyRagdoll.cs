/*
 * Switches limb physics on the server and mirrors it to clients: enabling makes every child
 * Rigidbody non-kinematic, and disabling makes them kinematic again.
 */
using Mirror;
using UnityEngine;

public class EnemyRagdoll : NetworkBehaviour
{
    [Server]
    public void ServerEnableRagdoll()
    {
        SetLimbsKinematic(false);
        RpcSetLimbsKinematic(false);
    }

    [Server]
    public void ServerDisableRagdoll()
    {
        SetLimbsKinematic(true);
        RpcSetLimbsKinematic(true);
    }

    [ClientRpc]
    private void RpcSetLimbsKinematic(bool isKinematic)
    {
        // The server set its own limbs before sending the RPC, so a host skips doing it twice.
        if (isServer)
            return;

        SetLimbsKinematic(isKinematic);
    }

    private void SetLimbsKinematic(bool isKinematic)
    {
        foreach (Rigidbody limb in GetComponentsInChildren<Rigidbody>())
            limb.isKinematic = isKinematic;
    }
}
