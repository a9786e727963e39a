/*
 * An empty component that marks an object as a key.
 */
using UnityEngine;

public class Key : MonoBehaviour
{
}
