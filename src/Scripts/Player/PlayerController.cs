/*
 * Holds a player's action state, synchronized to clients as a SyncVar.
 */
using Mirror;

public class PlayerController : NetworkBehaviour
{
    public enum ActionState { Normal, Ragdoll, StandUp }

    [SyncVar] public ActionState CurrentActionState;
}
