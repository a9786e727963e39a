/*
 * Records a picked-up key and deactivates it in the world.
 */
using Mirror;
using UnityEngine;

public class EnemyKeyHolder : NetworkBehaviour
{
    public GameObject heldKey;

    [Server]
    public void PickupKeyFromWorld(GameObject key)
    {
        heldKey = key;
        key.SetActive(false);
    }
}
