using UnityEngine;

/// <summary>Something a camera poser follows or looks at.</summary>
public interface ICameraTarget
{
    Vector3 GetFocusPosition();
}
