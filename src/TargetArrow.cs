/*
 * Draws a curved arrow from this object's position to a target along a four-point Bezier path.
 * SetBezierPoints samples the path into mLinePoints and the Line renderer, stopping short of the
 * end by a speed-based margin that the Tip renderer fills. SetFromTo moves the object to the start
 * and builds every control point as an offset from there. After SetDotLinker, cloned dots replace
 * the line and Update slides them along the sampled points.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetArrow : MonoBehaviour {
    float mKeyPointHeight = 2.0f;
    Bezier mLinePath;
    LineRenderer mLine;
    LineRenderer mTip;
    List<GameObject> mDots = new List<GameObject>();
    List<Vector3> mLinePoints = new List<Vector3>();


    const int DIVISION = 20;
    const float TIP_LEN = 0.5f;
    const float MEASURE_TIME = 0.05f;

    int mCount;

    // Use this for initialization
    void Awake() {
        mCount = 0;

        var rel_to = new Vector3(0, 0, 1);
        mLinePath = new Bezier(Vector3.zero, new Vector3(0, 0, TIP_LEN), new Vector3(0, 0, TIP_LEN), rel_to);
        // Requires child objects named Line and Tip, each with a LineRenderer.
        mLine = transform.Find("Line").GetComponent<LineRenderer>();
        mTip = transform.Find("Tip").GetComponent<LineRenderer>();
        // DIVISION + 1 must match the number of positions SetBezierPoints writes.
        mLine.positionCount = DIVISION + 1;
        mTip.positionCount = 2;

        SetBezierPoints(Vector3.zero, new Vector3(0, 0, TIP_LEN), new Vector3(0, 0, TIP_LEN), new Vector3(0, 0, 1));
    }

    public void SetKeyPointHeight(float height) {
        mKeyPointHeight = height;
    }

    public void SetFromTo(Vector3 from, Vector3 to) {
        transform.position = from;
        var rel_to = to - from;
        // Example: from (0,0,0) to (10,0,0) with height 2 gives control points (2,2,0) and
        // (8,2,0), bowing the arc upward.
        var keypoint0 = rel_to * 0.2f + Vector3.up * mKeyPointHeight;
        var keypoint1 = rel_to * 0.8f + Vector3.up * mKeyPointHeight;
        SetBezierPoints(Vector3.zero, keypoint0, keypoint1, rel_to);
    }

    public void SetColor(Color c) {
        var g = new Gradient();
        g.colorKeys = new[] { new GradientColorKey(c, 0), new GradientColorKey(c, 1) };
        mLine.colorGradient = g;
        mTip.colorGradient = g;

        foreach (var d in mDots) {
            var m = d.GetComponent<ParticleSystem>().main;
            m.startColor = c;
        }
        mLine.colorGradient = g;
    }

    // Update is called once per frame
    void Update() {
        mCount++;
        UpdateDots();
    }

    void UpdateDots() {
        if (mDots.Count > 0) {
            float last = mLinePoints.Count - 1;
            float unit = 1.0f / (mLinePoints.Count - 1);
            for (int i = 0; i < mDots.Count; i++) {
                var d = mDots[i].transform;
                // Frames per full pass; with 20 dots this is 1000 frames, and integer division
                // truncates for other counts.
                int lap = 1000 * mDots.Count / DIVISION;
                float idx_rate = (float)i / mDots.Count;
                // Each dot is offset by i/count of a lap, so the dots stay evenly spaced along the
                // path.
                float lap_rate = SoldanexMath.Mod(((float)mCount / lap) + idx_rate, 1.0f);
                int idx = Mathf.FloorToInt(lap_rate * last);
                // Example: lap_rate 0.37 with 21 points gives idx 7 and sub_rate 0.4, placing the
                // dot between points 7 and 8.
                float sub_rate = (lap_rate - idx * unit) * last;
                d.localPosition = Vector3.Lerp(mLinePoints[idx], mLinePoints[idx + 1], sub_rate);
            }
        }
    }

    public void SetLineWidth(float width) {
        mLine.startWidth = width;
        mLine.endWidth = width;
    }

    public void SetDotLinker(GameObject dotOrigin) {
        foreach (var d in mDots) Destroy(d);
        mDots.Clear();
        for (int i = 0; i < DIVISION; i++) {
            var childObj = Instantiate(dotOrigin);
            var trans = childObj.transform;
            trans.parent = transform;
            SoldanexTrans.LocalAllIdentity(trans);
            mDots.Add(childObj);
        }
        // The dots stand in for the line, while the tip stays visible.
        mLine.enabled = false;

        UpdateDots();
    }

    void SetBezierPoints(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
        mLinePath.p0 = p0;
        mLinePath.p1 = p1;
        mLinePath.p2 = p2;
        mLinePath.p3 = p3;

        //終端MEASURE_TIMEの間の移動量=モーションブラー的な軌跡線のspeed値になる.
        var tip_speed = (mLinePath.GetPointAtTime(1.0f) - mLinePath.GetPointAtTime(1.0f - MEASURE_TIME)).magnitude / MEASURE_TIME;
        float d = 0.0f;
        if (tip_speed > 0) {
            //0.5（秒の移動）を終端速度で割ることで時間を割り出して一回辺の線を見えなくする.
            d = (0.5f) / tip_speed;
            // Example: if the last 5% of the curve spans 0.25 units, speed is 5 and d is 0.1, so
            // the line ends at t 0.9 and the tip covers 0.9 to 1.
            d = Mathf.Clamp(d, 0, 1);
        }


        mLinePoints.Clear();
        for (int i = 0; i <= DIVISION; i++) {
            var time = ((float)i / DIVISION) * (1.0f - d);
            var pos = mLinePath.GetPointAtTime(time);
            mLine.SetPosition(i, pos);
            mLinePoints.Add(pos);
        }

        //軌跡線終端
        mTip.SetPosition(0, mLinePath.GetPointAtTime(1.0f));
        mTip.SetPosition(1, mLinePath.GetPointAtTime(1.0f - d));
    }
}
