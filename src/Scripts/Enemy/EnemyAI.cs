/*
 * Drives a networked enemy as a server-side state machine. The server keeps one EnemyState at a
 * time and runs one coroutine per state, which moves a NavMeshAgent and checks the enemy's senses
 * each frame. All state changes go through TransitionToState. Targets come from EnemyFOV, noises
 * arrive through HandleNoiseDetected, and any client can start ragdoll or stand-up through
 * commands. CurrentState is a SyncVar, and each change drives Animator parameters on the server
 * and, through a ClientRpc and the hook, on clients. The chase, investigate, key and attack states
 * share the current target and its last known position.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using FMODUnity;

public class EnemyAI : NetworkBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float patrolSpeed = 1.5f;
    [SerializeField] private float investigateSpeed = 2.5f;
    [SerializeField] private float chaseSpeed = 5f;
    [SerializeField] private float destinationSearchRadius = 10f;
    [SerializeField] private float idleWaitTime;
    [SerializeField] private LayerMask destinationLayerMask;
    
    
    /// <summary>
    /// Ragdoll is the only state without a coroutine, and it stays until StandUp is requested.
    /// </summary>
    public enum EnemyState { Idle, Patrol, Chase, InvestigatePlayerPosition, CollectKey, InvestigateNoise, Attack , Ragdoll, StandUp}
    

    /// <summary>
    /// The hook runs OnStateChanged on clients when the synced value arrives. The server calls the
    /// same method itself inside TransitionToState.
    /// </summary>
    [SyncVar(hook = nameof(OnStateChanged))]
    public EnemyState CurrentState = EnemyState.Idle;

    [Header("Animation States")]
    [SerializeField] private List<EnemyState> isWalkingStates;
    [SerializeField] private List<EnemyState> isAttackingStates;
    [SerializeField] private List<EnemyState> isStandingUpStates;

    private NavMeshAgent _agent;
    private Animator _anim;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyFOV _enemyFOV;
    private EnemyAttack _enemyAttack;
    private EnemyKeyHolder _enemyKeyHolder;
    private EnemyNoiseListener _noiseListener;
    private EnemyAnimationEvents _enemyAnimationEvents;

    // AI State vars
    private Vector3 _lastKnownTargetPosition;
    /// <summary>
    /// Set each frame from EnemyFOV.closestTarget by CheckForTarget or Chase. In CollectKey it is
    /// the key's transform.
    /// </summary>
    private Transform _currentTarget;
    /// <summary>
    /// Holds the running state coroutine so the next transition can stop it before starting
    /// another.
    /// </summary>
    private Coroutine _stateCoroutine;

    void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _anim = GetComponentInChildren<Animator>();
        _enemyRagdoll = GetComponent<EnemyRagdoll>();
        _enemyFOV = GetComponent<EnemyFOV>();
        _enemyAttack = GetComponent<EnemyAttack>();
        _enemyKeyHolder = GetComponent<EnemyKeyHolder>();
        _noiseListener = GetComponent<EnemyNoiseListener>();
        _enemyAnimationEvents = GetComponentInChildren<EnemyAnimationEvents>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // CurrentState starts as Idle, so this transition is not skipped by the same-state check
        // and starts the patrol loop.
        TransitionToState(EnemyState.Patrol);
    }

    [Server]
    private void TransitionToState(EnemyState newState)
    {
        // Re-entering the current state is ignored. The running coroutine keeps going and is not
        // restarted.
        if (CurrentState == newState) return;

        Debug.Log($"Transitioning to state: {newState}");

        // Stop the current state's coroutine
        if (_stateCoroutine != null)
            StopCoroutine(_stateCoroutine);
        
        // The state is set before the new coroutine starts because every loop tests CurrentState
        // to decide whether to keep running.
        CurrentState = newState;
        
        // Called directly so the server updates its own Animator and sends the visual RPC to
        // clients.
        OnStateChanged(CurrentState, newState);

        // Start the new state's coroutine
        switch (newState)
        {
            case EnemyState.Idle:
                _stateCoroutine = StartCoroutine(IdleState());
                break;
            case EnemyState.Patrol:
                _stateCoroutine = StartCoroutine(PatrolState());
                break;
            case EnemyState.Chase:
                _stateCoroutine = StartCoroutine(ChaseState());
                break;
            case EnemyState.InvestigatePlayerPosition:
                _stateCoroutine = StartCoroutine(InvestigatePlayerPositionState());
                break;
            case EnemyState.CollectKey:
                _stateCoroutine = StartCoroutine(CollectKeyState());
                break;
            case EnemyState.InvestigateNoise:
                _stateCoroutine = StartCoroutine(InvestigateNoiseState());
                break;
            case EnemyState.Attack:
                _stateCoroutine = StartCoroutine(AttackState());
                break;
            case EnemyState.Ragdoll:
                // Runs once and stores no coroutine, because the enemy stays limp until
                // CmdTriggerStandup.
                RagdollState();
                break;
            case EnemyState.StandUp:
                _stateCoroutine = StartCoroutine(StandUpState());
                break;
        }
    }

    private void OnStateChanged(EnemyState oldState, EnemyState newState)
    {
        UpdateAnimations(newState);

        if (isServer)
        {
            RpcUpdateVisualState(newState);
        }
    }
    
    [ClientRpc]
    private void RpcUpdateVisualState(EnemyState state)
    {
        // The host already updated its animations in OnStateChanged, so the host skips the RPC.
        if (isServer)
            return;

        UpdateAnimations(state);
    }
    
    private void UpdateAnimations(EnemyState state)
    {
        _anim.SetBool("isWalking", isWalkingStates.Contains(state));
        _anim.SetBool("isAttacking", isAttackingStates.Contains(state));
        _anim.SetBool("isStandingUp", isStandingUpStates.Contains(state));

        // Set layer weight
        _anim.SetLayerWeight(1, state == EnemyState.Attack ? 1 : 0);
    }

    [Server]
    private IEnumerator IdleState()
    {
        // Setting the destination to the current position halts the agent while it waits.
        _agent.SetDestination(transform.position);
        ChangeSpeed(patrolSpeed);
        
        // wait for a few seconds before returning to patrol state
        yield return new WaitForSeconds(idleWaitTime);
        
        // If state hasn't changed, return to patrol
        if (CurrentState == EnemyState.Idle)
            TransitionToState(EnemyState.Patrol);
    }


    [Server]
    private IEnumerator PatrolState()
    {
        // Set destination and speed
        ChangeSpeed(patrolSpeed);
        _agent.SetDestination(transform.position);

        // Picks a new random waypoint when the agent has no path or is within 0.5 units of its
        // goal. CheckForTarget can leave Patrol on any frame.
        while (CurrentState == EnemyState.Patrol)
        {
            // Check if needs new destination
            if (!_agent.hasPath || _agent.remainingDistance < 0.5f)
                FindNewDestination();

            // Check if player is in sight
            CheckForTarget();

            yield return null;
        }
    }

    [Server]
    private IEnumerator ChaseState()
    {
        ChangeSpeed(chaseSpeed);
        // The sound plays once on entering Chase, not each frame.
        PlayGlobalSoundThroughAudioManager(FMODEvents.Instance.enemyChaseStarted, transform.position);

        while (CurrentState == EnemyState.Chase)
        {
            _currentTarget = _enemyFOV.closestTarget;

            if (_currentTarget != null)
            {
                _lastKnownTargetPosition = _currentTarget.position;
                _agent.SetDestination(_lastKnownTargetPosition);

                // Check if path is reachable
                if (!_agent.hasPath)
                {
                    // When the target is off the NavMesh, this searches within twice the agent's
                    // height for the nearest walkable point. If none is found or no path is
                    // possible, the enemy gives up and goes Idle.
                    if (NavMesh.SamplePosition(_lastKnownTargetPosition, out NavMeshHit hit, _agent.height * 2, NavMesh.AllAreas))
                    {
                        // Move to closest NavMesh point
                        _lastKnownTargetPosition = hit.position;
                        _agent.SetDestination(_lastKnownTargetPosition);
                        
                        if (!_agent.hasPath)
                        {
                            Debug.LogError("Enemy cannot find path even to closest NavMesh point.");
                            TransitionToState(EnemyState.Idle);
                        }
                    }
                    else
                    {
                        Debug.LogError("No valid NavMesh position near target.");
                        TransitionToState(EnemyState.Idle);
                    }
                }

                // Check distance to target
                if (Vector3.Distance(transform.position, _lastKnownTargetPosition) < 2)
                    TransitionToState(EnemyState.Attack);
            }
            else
            {
                // Lost sight of target, go to last known pos
                TransitionToState(EnemyState.InvestigatePlayerPosition);
            }

            yield return null;
        }
    }

    [Server]
    private IEnumerator InvestigatePlayerPositionState()
    {
        ChangeSpeed(chaseSpeed);

        while (CurrentState == EnemyState.InvestigatePlayerPosition)
        {
            _agent.SetDestination(_lastKnownTargetPosition);
            // Check if arrived at last known position, or as near as the path goes
            if (Vector3.Distance(transform.position, _agent.pathEndPosition) < 1)
                TransitionToState(EnemyState.Patrol);

            CheckForTarget();
            yield return null;
        }
    }

    [Server]
    private IEnumerator CollectKeyState()
    {
        ChangeSpeed(investigateSpeed);

        while (CurrentState == EnemyState.CollectKey)
        {
            // Covers a key that was destroyed or picked up elsewhere, since Unity's null check is
            // also true for destroyed objects.
            if (_currentTarget == null)
            {
                TransitionToState(EnemyState.Patrol);
                yield break;
            }

            _lastKnownTargetPosition = _currentTarget.position;
            _agent.SetDestination(_lastKnownTargetPosition);

            // Check if arrived
            if (Vector3.Distance(transform.position, _lastKnownTargetPosition) < 1)
            {
                // The target is cleared right after pickup, and the 0.5 s pause gives the pickup
                // time before patrolling resumes.
                _enemyKeyHolder.PickupKeyFromWorld(_currentTarget.gameObject);
                _currentTarget = null;
                yield return new WaitForSeconds(0.5f);
                TransitionToState(EnemyState.Patrol);
            }

            yield return null;
        }
    }

    [Server]
    private IEnumerator InvestigateNoiseState()
    {
        ChangeSpeed(chaseSpeed);

        // Play sound & move to noise position
        PlayGlobalSoundThroughAudioManager(FMODEvents.Instance.enemyNoiseHeard, transform.position); 
        // The destination is set once from the listener. A later noise during this state does not
        // move it, because the same-state transition is ignored.
        _agent.SetDestination(_noiseListener.lastHeardPosition);

        while (CurrentState == EnemyState.InvestigateNoise)
        {
            // If reached noise position, return to patrol
            if (!_agent.pathPending && _agent.remainingDistance < 0.5f)
                TransitionToState(EnemyState.Patrol);
            
            CheckForTarget();
            yield return null;
        }
    }
    
    [Server]
    private IEnumerator AttackState()
    {
        // Restarts the swing on layer 1 from time 0, the layer UpdateAnimations weights to 1 in
        // Attack.
        _anim.Play("enemySwingMelee", 1, 0.0f);

        // Wait after playing attack animation
        float attackTime = _enemyAnimationEvents.GetAnimationClipLength("enemySwingMelee");
        float timePassed = 0;
        
        // Waits for the clip's length by adding frame times. For example, a 1.2 s clip at 60 fps
        // takes about 72 frames. During that time the agent keeps following the target, or its
        // last position if the target is gone.
        while (timePassed < attackTime)
        {
            if (_currentTarget != null)
            {
                _lastKnownTargetPosition = _currentTarget.position;
            }

            _agent.SetDestination(_lastKnownTargetPosition);
        
            timePassed += Time.deltaTime;
            yield return null;
        }
        
        TransitionToState(EnemyState.Patrol);
    }

    [Server]
    private void RagdollState()
    {
        // The path is cleared and the agent and Animator are disabled before the ragdoll is
        // enabled, so neither moves the body while physics controls it.
        _agent.ResetPath();
        _agent.enabled = false;
        _anim.enabled = false;
        _enemyRagdoll.ServerEnableRagdoll();
    }

    [Server]
    private IEnumerator StandUpState()
    {
        // Undoes RagdollState in reverse order: agent and Animator back on, then ragdoll off, then
        // the stand-up clip plays on the base layer.
        _agent.enabled = true;
        _anim.enabled = true;
        _enemyRagdoll.ServerDisableRagdoll();
        
        _anim.Play("enemyStandUpB", 0, 0f);
        // Wait after playing standup animation
        float animLength = _enemyAnimationEvents.GetAnimationClipLength("enemyStandUpB");
        yield return new WaitForSeconds(animLength);
        TransitionToState(EnemyState.Patrol);
    }
    
    [Server]
    private void FindNewDestination()
    {
        // Candidate waypoints are colliders on destinationLayerMask within
        // destinationSearchRadius. If none are found the destination is kept, and Patrol tries
        // again next frame.
        Collider[] possibleDestinations = Physics.OverlapSphere(transform.position, destinationSearchRadius, destinationLayerMask);
        if (possibleDestinations.Length > 0)
        {
            int randomDestinationIndex = Random.Range(0, possibleDestinations.Length);
            Transform destination = possibleDestinations[randomDestinationIndex].transform;
            _agent.SetDestination(destination.position);
        }
    }

    [Server]
    private void CheckForTarget()
    {
        _currentTarget = _enemyFOV.closestTarget;
        if (_currentTarget == null)
            return;
        
        // Keys take priority over players. A player who is ragdolled or standing up is ignored, so
        // the enemy keeps its current state.
        if (IsTargetKey(_currentTarget))
            TransitionToState(EnemyState.CollectKey);
        else if (!IsTargetDeadOrRagdoll(_currentTarget))
            TransitionToState(EnemyState.Chase);
    }

    [Server]
    private bool IsTargetKey(Transform target)
    {
        // Unity's implicit bool conversion makes this true only when a Key component is present.
        return target.GetComponent<Key>();
    }

    [Server]
    private bool IsTargetDeadOrRagdoll(Transform target)
    {
        // A target with no PlayerController in its parents returns false, so CheckForTarget treats
        // it as a chase target.
        PlayerController player = target.GetComponentInParent<PlayerController>();
        return player != null && (player.CurrentActionState == PlayerController.ActionState.Ragdoll || player.CurrentActionState == PlayerController.ActionState.StandUp);
    }

    [Server]
    private void ChangeSpeed(float newSpeed)
    {
        _agent.speed = newSpeed;
    }

    
    [Server]
    private void PlayGlobalSoundThroughAudioManager(EventReference soundEvent, Vector3 position)
    {
        // Play for host, cause global sounds 
        
        AudioManager.Instance.PlayOneShot(soundEvent, position);
        
        // FMOD references go over the network by GUID. The RPC handler skips the host, which
        // already played the sound above.
        RpcPlayGlobalSoundThroughAudioManager(soundEvent.Guid, position);
    }
    
    [ClientRpc]
    private void RpcPlayGlobalSoundThroughAudioManager(FMOD.GUID soundGuid, Vector3 position)
    {
        if (isServer)
            return;

        AudioManager.Instance.PlayOneShot(soundGuid, position);
    }

    [Server]
    public void HandleNoiseDetected(Vector3 noisePosition)
    {
        // Noise is ignored while the enemy is down, idle, chasing or attacking.
        if (CurrentState == EnemyState.Ragdoll || CurrentState == EnemyState.StandUp || CurrentState == EnemyState.Idle)
            return;

        if (CurrentState == EnemyState.Chase || CurrentState == EnemyState.Attack)
            return;
        
        TransitionToState(EnemyState.InvestigateNoise);
    }

    /// <summary>
    /// requiresAuthority is false, so any connected client can call this, not only the object's
    /// owner.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdTriggerRagdoll()
    {
        TransitionToState(EnemyState.Ragdoll);
    }

    [Command(requiresAuthority = false)]
    public void CmdTriggerStandup()
    {
        TransitionToState(EnemyState.StandUp);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // Shows the waypoint search radius in the editor.
        Gizmos.DrawWireSphere(transform.position, destinationSearchRadius);
    }
}
