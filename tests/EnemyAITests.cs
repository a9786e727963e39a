/*
 * xUnit tests that build a fresh scene for each test instance, redirect console output into a
 * StringWriter, and check the enemy's state, agent speed, position, animator values and printed
 * lines after stepping frames. Each test places players, keys or points, spawns the enemy to start
 * its server coroutines, runs time in 0.02 s frames, then asserts. Sounds are counted by their
 * GUID text. RPC bodies are invoked directly by reflection to act as a client that is not the
 * server.
 */
using Mirror;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using static EnemyScene;
using Xunit;
using State = EnemyAI.EnemyState;

// The tests share the scene. The enemy stands at the origin facing +z.
public class EnemyAITests
{
    private readonly StringWriter _output = new();
    private readonly EnemyAI _enemy = Build();
    private NavMeshAgent Agent => _enemy.GetComponent<NavMeshAgent>();
    private Animator Anim => _enemy.GetComponentInChildren<Animator>();
    private bool LimbKinematic => _enemy.GetComponentInChildren<Rigidbody>().isKinematic;
    private Vector3 Position => _enemy.transform.position;

    /// <summary>
    /// FMOD and Animator lines and errors go to the console, so redirecting it lets Played and
    /// Contains inspect them.
    /// </summary>
    public EnemyAITests() => Console.SetOut(_output);

    private void Spawn() => NetworkServer.Spawn(_enemy.gameObject);

    /// <summary>
    /// With no speed given, the agent's speed is compared with itself, so only the state is
    /// checked.
    /// </summary>
    private void Expect(State state, float? speed = null) => Assert.Equal((state, speed ?? Agent.speed), (_enemy.CurrentState, Agent.speed));

    private GameObject Player(float x, float z, PlayerController.ActionState state = 0)
    {
        GameObject player = Place("Player", TargetLayer, new Vector3(x, 0, z));
        player.AddComponent<PlayerController>().CurrentActionState = state;
        return player;
    }

    /// <summary>
    /// Splitting on the GUID text gives one more piece than there are occurrences: output with two
    /// plays of event 00000002 splits into three pieces, giving 2.
    /// </summary>
    private int Played(int guid) => _output.ToString().Split($"event {guid:x8}").Length - 1;

    /// <summary>
    /// Invokes a private RPC body as a receiving client would; isServer stays false until Spawn.
    /// </summary>
    private void Rpc(Component target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    [Fact]
    public void PatrolsBetweenItsPointsWithinTheRadius()
    {
        // The point at x 11 and the one on layer 0 must never be visited: a minimum of -3.98
        // floors to -4, while reaching 11 would make the ceiling 11 and fail.
        foreach (float x in new[] { 4f, -4f, 11f })
            Place("Point", PatrolLayer, new Vector3(x, 0, 0));
        Place("Other layer", 0, new Vector3(0, 0, 4));
        Spawn();
        float minX = 0, maxX = 0, maxZ = 0;
        // Samples the position once per simulated second for 30 seconds, with Run(1) as the loop
        // step.
        for (int second = 0; second < 30; second++, Run(1))
            (minX, maxX, maxZ) = (Math.Min(minX, Position.x), Math.Max(maxX, Position.x), Math.Max(maxZ, Position.z));
        Expect(State.Patrol, 1.5f);
        Assert.Equal((-4, 4, 0), (MathF.Floor(minX), MathF.Ceiling(maxX), maxZ));
    }

    [Fact]
    public void ChasesASeenPlayerAndAttacksWithinReach()
    {
        // Two players in view: one at about 5.83 units and 31° off, the other 3 units straight
        // ahead, which is nearer.
        Player(-3, 5);
        GameObject player = Player(0, 3);
        Spawn();
        Run(0.1f);
        Expect(State.Chase, 5);
        // One chase sound, and x staying 0 shows the enemy walked straight along +z toward the
        // nearer player.
        Assert.Equal((1, 0f, true), (Played(1), Position.x, Position.z > 0.4f));
        Run(0.2f);
        Assert.Contains("enemySwingMelee plays on layer 1", _output.ToString());
        // Hiding the player and moving it out of reach leaves the attack to run on its own, so the
        // next asserts show how long Attack lasts.
        player.SetActive(false);
        player.transform.position = new Vector3(0, 0, 5);
        Run(0.5f);
        Assert.Equal((State.Attack, true, 1f), (_enemy.CurrentState, Position.z > 3, Anim.GetLayerWeight(1)));
        Run(0.5f);
        Expect(State.Patrol);
    }

    [Fact]
    public void GoesWhereItLastSawThePlayer()
    {
        // Caps the walkable area at z 5.5, so a destination at the player's z 7 samples to z 5.5,
        // 1.5 units away and within the 2-unit limit.
        NavMesh.walkableMax.z = 5.5f;
        GameObject player = Player(0, 7);
        Spawn();
        Run(0.2f);
        player.SetActive(false);
        Run(0.1f);
        Expect(State.InvestigatePlayerPosition, 5);
        Run(1);
        Assert.Equal((State.Patrol, true), (_enemy.CurrentState, Position.z > 4.5f));
    }

    [Fact]
    public void CollectsASeenKey()
    {
        GameObject key = Place("Key", TargetLayer, new Vector3(0, 0, 3));
        key.AddComponent<Key>();
        Spawn();
        Run(1.1f);
        Expect(State.CollectKey, 2.5f);
        // The key is stored in EnemyKeyHolder and deactivated, so OverlapSphere no longer returns
        // it.
        Assert.Same(key, _enemy.GetComponent<EnemyKeyHolder>().heldKey);
        Run(0.5f);
        Expect(State.Patrol);
    }

    // Down, past half the view angle, beyond the view radius
    [Theory]
    [InlineData(0, 3, PlayerController.ActionState.Ragdoll)]
    [InlineData(0, 3, PlayerController.ActionState.StandUp)]
    [InlineData(5, 1, PlayerController.ActionState.Normal)]
    [InlineData(0, 9, PlayerController.ActionState.Normal)]
    public void LeavesADownedOrUnseenPlayerAlone(float x, float z, PlayerController.ActionState state)
    {
        // In the cases, (5, 1) is about 79° off the facing, past the 60° half angle, and (0, 9)
        // lies beyond the 8-unit radius.
        Player(x, z, state);
        Spawn();
        Expect(State.Patrol);
    }

    [Fact]
    public void InvestigatesANoiseUnlessChasingOrDown()
    {
        Spawn();
        EnemyNoiseListener listener = _enemy.GetComponent<EnemyNoiseListener>();
        listener.HearNoise(new Vector3(3, 0, 0));
        Expect(State.InvestigateNoise, 5);
        Run(1);
        // An x past 2.5 shows the enemy walked most of the way to the noise at x 3 before going
        // back to Patrol.
        Assert.Equal((State.Patrol, true), (_enemy.CurrentState, Position.x > 2.5f));
        Player(7, 0);
        Run(0.1f);
        listener.HearNoise(new Vector3());
        Expect(State.Chase);
        _enemy.CmdTriggerRagdoll();
        // Neither noise changes the state, and the noise sound counts 1, from the first noise
        // only.
        listener.HearNoise(new Vector3());
        Assert.Equal((State.Ragdoll, 1), (_enemy.CurrentState, Played(2)));
    }

    [Fact]
    public void RagdollsWhenKnockedDownThenStandsUp()
    {
        Spawn();
        _enemy.CmdTriggerRagdoll();
        // A non-kinematic limb shows the ragdoll was enabled on the Limb that Build creates.
        Assert.Equal((State.Ragdoll, false, false, false, false), (_enemy.CurrentState, Agent.hasPath, Agent.enabled, Anim.enabled, LimbKinematic));
        _enemy.CmdTriggerStandup();
        Assert.Equal((true, true, true, true), (Agent.enabled, Anim.enabled, LimbKinematic, Anim.GetBool("isStandingUp")));
        Assert.Contains("enemyStandUpB plays on layer 0", _output.ToString());
        // The timings bracket the 1.5 s stand-up clip from Build: StandUp is expected at 1.4 s and
        // Patrol at 1.6 s.
        Run(1.4f);
        Expect(State.StandUp);
        Run(0.2f);
        Expect(State.Patrol);
    }

    [Fact]
    public void IdlesWhenThePlayerCannotBeReached()
    {
        // The ±2 square leaves a player at z 7 about 5 units from its nearest walkable point,
        // beyond the 2-unit limit, so no destination can be set.
        NavMesh.walkableMin = new Vector3(-2, 0, -2);
        NavMesh.walkableMax = new Vector3(2, 0, 2);
        GameObject player = Player(0, 7);
        Spawn();
        Assert.Contains("Error: No valid NavMesh position near target.", _output.ToString());
        player.SetActive(false);
        // Idle is expected just short of IdleWaitTime and Patrol just after it, and z 0 shows the
        // enemy never moved.
        Run(IdleWaitTime - 0.1f);
        Assert.Equal((State.Idle, 0f), (_enemy.CurrentState, Position.z));
        Run(0.2f);
        Expect(State.Patrol);
    }

    [Fact]
    public void ClientCopyMirrorsStateLimbsAndSoundWhileTheHostReturns()
    {
        // The first pass runs without Spawn, so the RPCs act as on a client. On the second pass,
        // onHost as the kinematic value asks the host for true, so limbs staying false show the
        // RPC returned early, and Played(2) staying 1 shows the sound was skipped.
        foreach (bool onHost in new[] { false, true })
        {
            if (onHost)
                Spawn();
            Rpc(_enemy, "RpcUpdateVisualState", State.Attack);
            Rpc(_enemy.GetComponent<EnemyRagdoll>(), "RpcSetLimbsKinematic", onHost);
            Rpc(_enemy, "RpcPlayGlobalSoundThroughAudioManager", FMODEvents.Instance.enemyNoiseHeard.Guid, new Vector3());
            Assert.Equal((onHost, !onHost, !onHost, false, 1), (Anim.GetBool("isWalking"), Anim.GetBool("isAttacking"), Anim.GetLayerWeight(1) == 1, LimbKinematic, Played(2)));
        }
    }
}
