/*
 * Looks up an animation clip's length by name in the Animator's controller, returning 0 when no
 * clip has that name.
 */
using UnityEngine;

public class EnemyAnimationEvents : MonoBehaviour
{
    public float GetAnimationClipLength(string clipName)
    {
        foreach (AnimationClip clip in GetComponent<Animator>().runtimeAnimatorController.animationClips)
        {
            if (clip.name == clipName)
                return clip.length;
        }
        return 0;
    }
}
