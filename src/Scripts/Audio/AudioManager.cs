/*
 * A singleton set in Awake that passes one-shot sounds, by event reference or by GUID, with a
 * world position straight to FMOD's RuntimeManager.
 */
using FMODUnity;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void PlayOneShot(EventReference sound, Vector3 worldPosition)
    {
        RuntimeManager.PlayOneShot(sound, worldPosition);
    }

    public void PlayOneShot(FMOD.GUID soundGuid, Vector3 worldPosition)
    {
        RuntimeManager.PlayOneShot(soundGuid, worldPosition);
    }
}
