/*
 * Declares an empty component type derived from CacheBehaviour that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalReferenceBase : CacheBehaviour
{
}
