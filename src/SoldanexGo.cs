/*
 * Switches the game object that carries the given component on or off.
 */
using UnityEngine;

public static class SoldanexGo
{
    public static void Activate(Component target)
    {
        target.gameObject.SetActive(true);
    }

    public static void Deactivate(Component target)
    {
        target.gameObject.SetActive(false);
    }
}
