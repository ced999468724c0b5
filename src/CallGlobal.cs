/*
 * Calls GlobalBase.gi() once when this component starts, and does nothing else.
 */
using UnityEngine;
public class CallGlobal : MonoBehaviour {
    void Start(){
        GlobalBase.gi();
    }
}
