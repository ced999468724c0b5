/*
 * Forwards each 2D trigger entry on this object to mTarget as IUseTriggerEnter2DDelegate, passing
 * this GameObject and the entering collider.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TriggerEnter2DDelegate : MonoBehaviour
{
    [Restrict(typeof(IUseTriggerEnter2DDelegate))] public MonoBehaviour mTarget = null;
    void Awake() {
    }

    void OnTriggerEnter2D(Collider2D collision) {
        var target = mTarget as IUseTriggerEnter2DDelegate;
        target.ReceiveTriggerEnter2D(gameObject, collision);
    }
}
