// The start: plays Unity's part and the rest of the game.
using Mirror;
using System;
using UnityEngine;
using UnityEngine.AI;
using static EnemyScene;

EnemyAI enemy = Build();
// Four patrol points, 6 units out on ±x and ±z, are placed before Spawn starts the server
// coroutines.
foreach (int at in new[] { -6, 6 })
{
    Place("Patrol point", PatrolLayer, new Vector3(at, 0, 0));
    Place("Patrol point", PatrolLayer, new Vector3(0, 0, at));
}
// Spawn marks each NetworkBehaviour as server and calls OnStartServer, which starts EnemyFOV's
// search.
NetworkServer.Spawn(enemy.gameObject);
Run(3);

GameObject player = Place("Player", TargetLayer, new Vector3());
PlayerController playerController = player.AddComponent<PlayerController>();
Show(player, 5, 0.7f, "A player is seen and reached, then hides");
Run(1.2f);
Show(player, 6, 0.3f, "A player is seen, then hides");
Run(1.5f);
Show(Place("Key", TargetLayer, new Vector3()).AddComponent<Key>().gameObject, 3, 2, "A key comes into view");
// The same player object is reused here, now set to Ragdoll before it is shown again.
playerController.CurrentActionState = PlayerController.ActionState.Ragdoll;
Show(player, 3, 1, "A downed player lies in view");

Console.WriteLine("\n-- A noise is made");
enemy.GetComponent<EnemyNoiseListener>().HearNoise(enemy.transform.position + new Vector3(4, 0, 0));
Run(1.5f);
Console.WriteLine("\n-- The enemy is knocked down, then gets up");
enemy.CmdTriggerRagdoll();
Run(1);
enemy.CmdTriggerStandup();
Run(2);

// Shrinks the walkable area to a 2 by 2 square around the enemy, so a point 7 units ahead samples
// to about 6 units away, beyond the 2-unit limit SetDestination uses.
NavMesh.walkableMin = enemy.transform.position - new Vector3(1, 0, 1);
NavMesh.walkableMax = enemy.transform.position + new Vector3(1, 0, 1);
playerController.CurrentActionState = PlayerController.ActionState.Normal;
Show(player, 7, IdleWaitTime + 0.5f, "A player stands off the walkable area");

// Shows the target in front of the enemy for a while
void Show(GameObject target, float distance, float seconds, string what)
{
    Console.WriteLine($"\n-- {what}");
    // Placing the target along the current facing keeps it inside the view angle however the enemy
    // has turned; 7 units is still within the 8-unit radius.
    target.transform.position = enemy.transform.position + enemy.transform.forward * distance;
    target.SetActive(true);
    Run(seconds);
    // Inactive objects are skipped by OverlapSphere, so this hides the target from the FOV.
    target.SetActive(false);
}
