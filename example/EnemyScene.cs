/*
 * Builds the enemy scene in code the way prefabs and the inspector would: the audio singletons, an
 * enemy with its model, animator, limb and AI components, and objects placed on layers. Build must
 * come first because Host.NewScene clears every object and coroutine. Private fields are filled by
 * reflection before the enemy is spawned, so they hold their values before any OnStartServer runs.
 * Place adds the collider that overlap searches need, and Run advances the scene at a fixed 0.02 s
 * step.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using State = EnemyAI.EnemyState;

// The scene as the game's prefabs and inspector hold it, and its frames
public static class EnemyScene
{
    /// <summary>
    /// Layers are bit positions: the masks below are 1 &lt;&lt; layer, so layer 6 gives 64 and
    /// layer 7 gives 128.
    /// </summary>
    public const int PatrolLayer = 6;
    public const int TargetLayer = 7;
    public const float IdleWaitTime = 2;

    // A new scene with the audio and an enemy at the origin, not spawned yet
    public static EnemyAI Build()
    {
        // Resets the shared object list, coroutines, random seed and walkable area, so each Build
        // starts from the same state.
        Host.NewScene();
        // AddComponent runs Awake, so FMODEvents.Instance and AudioManager.Instance point at these
        // components from here on.
        FMODEvents events = new GameObject("Audio").AddComponent<FMODEvents>();
        events.gameObject.AddComponent<AudioManager>();
        // Distinct Data1 values make the two events print as 00000001 and 00000002, which the
        // tests count in the output.
        events.enemyChaseStarted.Guid.Data1 = 1;
        events.enemyNoiseHeard.Guid.Data1 = 2;

        GameObject enemy = new GameObject("Enemy");
        GameObject model = new GameObject("Model");
        model.transform.SetParent(enemy.transform);
        // EnemyAnimationEvents reads clip lengths by name from this list: 1 s for the swing and
        // 1.5 s for standing up.
        model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        {
            animationClips = new[] { new AnimationClip { name = "enemySwingMelee", length = 1 }, new AnimationClip { name = "enemyStandUpB", length = 1.5f } }
        };
        model.AddComponent<EnemyAnimationEvents>();
        GameObject limb = new GameObject("Limb");
        limb.transform.SetParent(model.transform);
        // EnemyRagdoll flips isKinematic on every Rigidbody under the enemy, and this limb is the
        // one the tests read.
        limb.AddComponent<Rigidbody>().isKinematic = true;

        enemy.AddComponent<NavMeshAgent>();
        // The FOV then finds only objects on TargetLayer, mask 128.
        Set(enemy.AddComponent<EnemyFOV>(), "targetMask", (LayerMask)(1 << TargetLayer));
        enemy.AddComponent<EnemyRagdoll>();
        enemy.AddComponent<EnemyAttack>();
        enemy.AddComponent<EnemyKeyHolder>();
        enemy.AddComponent<EnemyNoiseListener>();
        EnemyAI ai = enemy.AddComponent<EnemyAI>();
        Set(ai, "idleWaitTime", IdleWaitTime);
        Set(ai, "destinationLayerMask", (LayerMask)(1 << PatrolLayer));
        Set(ai, "isWalkingStates", new List<State> { State.Patrol, State.Chase, State.InvestigatePlayerPosition, State.CollectKey, State.InvestigateNoise });
        Set(ai, "isAttackingStates", new List<State> { State.Attack });
        Set(ai, "isStandingUpStates", new List<State> { State.StandUp });
        return ai;
    }

    /// <summary>
    /// The collider is required because Physics.OverlapSphere returns only objects that have one.
    /// </summary>
    public static GameObject Place(string name, int layer, Vector3 position)
    {
        GameObject obj = new GameObject(name) { layer = layer };
        obj.transform.position = position;
        obj.AddComponent<Collider>();
        return obj;
    }

    public static void Run(float seconds)
    {
        // Partial frames round up: Run(3) runs 150 frames, and 0.51 s runs 26.
        for (int frame = 0; frame < seconds * 50; frame++)
            Host.RunFrame(0.02f);
    }

    // Sets a serialized field as the inspector does
    private static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
}
