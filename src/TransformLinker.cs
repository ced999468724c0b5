/*
 * Keeps a TargetArrow between a source transform and either another transform or a fixed point,
 * redraws it only when an end moves, and pulses the line width every frame.
 */
using UnityEngine;

[RequireComponent(typeof(TargetArrow))]
public class TransformLinker : MonoBehaviour {
    TargetArrow mArrow;
    Transform mFrom;
    Transform mTo;
    Vector3 mFromPos;
    Vector3 mToPos;
    float mWidthCenter;
    bool mIsUseTransLink = false;
    int mLap = 60;
    const float AMP_RATE = 0.2f;

    int mCount;

    public void SetWidth(float width) {
        mWidthCenter = width;
    }

    void Awake() {
        mArrow = GetComponent<TargetArrow>();
        mWidthCenter = AMP_RATE;
        mIsUseTransLink = false;

        ++mCount;
    }

    public void SetFromTo(Transform from, Transform to) {
        mFrom = from;
        mTo = to;
        mIsUseTransLink = true;
    }

    public void SetFromTo(Transform from, Vector3 to) {
        mFrom = from;
        mToPos = to;
        mTo = null;
        mIsUseTransLink = false;
        mArrow.SetFromTo(from.position, to);
        Update();
    }

    void Update() {
        // A destroyed end, or no SetFromTo before the first Update, ends in the Destroy branch.
        if (mFrom != null && mTo != null) {
            // Cached positions start at zero, so ends lying exactly at the origin skip the first
            // redraw.
            if (mFromPos != mFrom.position || mToPos != mTo.position) {
                mArrow.SetFromTo(mFrom.position, mTo.position);
                mFromPos = mFrom.position;
                mToPos = mTo.position;
            }
        } else if (mFrom != null && !mIsUseTransLink) {
            if (mFromPos != mFrom.position) {
                mArrow.SetFromTo(mFrom.position, mToPos);
                mFromPos = mFrom.position;
            }
        } else {
            Destroy(gameObject);
        }

        ++mCount;

        // One sine cycle per mLap (60) frames; with the default center of 0.2 the width swings
        // between 0.16 and 0.24.
        float amp = AMP_RATE * Mathf.Sin((mCount % mLap) / (float)mLap * 2.0f * Mathf.PI);
        float width = mWidthCenter * (1 + amp);

        mArrow.SetLineWidth(width);
    }
}
