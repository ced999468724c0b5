/*
 * Each frame, moves this object to a followed transform's position plus a fixed world offset;
 * rotation is untouched, and nothing happens without a target.
 */
using UnityEngine;

public class TransformTrace : MonoBehaviour
{
    Transform mTraceTrans;
    Vector3 mRelativePosition;

    public void SetTraceTrans(Transform trans, Vector3 relativePosition){
        mTraceTrans = trans;
        mRelativePosition = relativePosition;
    }

    // Update is called once per frame
    void Update () {
		if(mTraceTrans){
            transform.position = mTraceTrans.position + mRelativePosition;
        }
	}
}
