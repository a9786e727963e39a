// Stand-in for FMOD: with no sound device, a one-shot writes out what played where.
using System;
using UnityEngine;

namespace FMOD
{
    public struct GUID
    {
        public int Data1;

        public override string ToString() => $"{Data1:x8}";
    }
}

namespace FMODUnity
{
    public struct EventReference
    {
        public FMOD.GUID Guid;
    }

    public static class RuntimeManager
    {
        public static void PlayOneShot(EventReference eventReference, Vector3 position) => PlayOneShot(eventReference.Guid, position);

        public static void PlayOneShot(FMOD.GUID guid, Vector3 position) => Console.WriteLine($"FMOD: event {guid} plays at {position}");
    }
}
