/*
 * An empty network component that adds nothing to NetworkBehaviour.
 */
using Mirror;

public class EnemyAttack : NetworkBehaviour
{
}
