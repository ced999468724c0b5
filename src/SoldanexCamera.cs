using UnityEngine;

public static class SoldanexCamera
{
    /// <summary>
    /// Screen point to world point for either projection; screen_pos.z is the distance in front of
    /// the camera.
    /// </summary>
    public static Vector3 ScreenToWorldPointFlex(Camera camera, Vector3 screen_pos)
    {
        return camera.ScreenToWorldPoint(screen_pos);
    }
}
