/*
 * Moves a point along an ordered node list. mCurrentIdx is the last node passed, mCurrentEdge is
 * the edge to the next node, and mTimeInEdge is the normalized progress on that edge, measured
 * toward the next node. GenRailRider uses the graph's own node list as the route.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoldanexGraphRider
{
    private List<SoldanexNode> mRoute;
    private SoldanexEdge mCurrentEdge;
    private float mTimeInEdge;
    private int mCurrentIdx;

    public static SoldanexGraphRider GenRailRider(SoldanexGraph graph, int from_idx)
    {
        var graph_rider = new SoldanexGraphRider();
 
        graph_rider.Init(graph.GetRailOneWay(), from_idx);

        return graph_rider;
    }

    /// <summary>
    /// from_idx must be below Count - 1, because the edge to the next node is looked up at once.
    /// </summary>
    public void Init(List<SoldanexNode> route, int from_idx)
    {
        mRoute = route;
        mTimeInEdge = 0.0f;
        mCurrentIdx = from_idx;
        mCurrentEdge = mRoute[from_idx].CalcEdge(mRoute[from_idx+1]);
    }

    public bool IsReachAtIdx(int idx)
    {
        return mCurrentIdx == idx;
    }

    public bool IsEnd()
    {
        return mCurrentIdx == mRoute.Count - 1;
    }

    public Vector3 GetStartPos()
    {
        return mRoute[0].transform.position;
    }

    public Vector3 GetIdxPos(int idx)
    {
        return mRoute[idx].transform.position;
    }

    public Vector3 GetEndPos()
    {
        return mRoute[mRoute.Count - 1].transform.position;
    }

    public Vector3 GetCurrentPos()
    {
        if (IsEnd())
        {
            return mRoute[mRoute.Count - 1].transform.position;
        }

        // The next node is passed as the target, so the time is measured toward it whichever way
        // the edge was built.
        return mCurrentEdge.GetCurrentPos(mRoute[mCurrentIdx + 1], mTimeInEdge);
    }

    //  現段階では低速限定（ルートに初期化時の速度に比べてはるかに狭いノード間が含まれていると、モデルが飛ぶ）
    public Vector3 CalcNextPos(float spd, int target_idx, out bool isEnd)
    {
        // Already at the target: returns its position without moving.
        if (IsReachAtIdx(target_idx))
        {
            //  輸送が完了して目的地に到着している
            isEnd = true;
            return mRoute[target_idx].transform.position;
        }

        //  輸送中
        isEnd = false;

        bool is_end_path;

        //  計算
        var next_pos = mCurrentEdge.GetNextPos(mRoute[mCurrentIdx+1], mTimeInEdge, spd, out mTimeInEdge,
            out is_end_path);

       
        //    ノード間の移動が完了していたら
        if(is_end_path)
        {
            //  進行方向の場合
            if (spd > 0.0f)
            {
                
                //  次のノードの通過処理
                mCurrentIdx = Mathf.Min(mRoute.Count - 1, mCurrentIdx + 1);

                //  次のパスを計算
                mTimeInEdge = 0.0f;
                if (mCurrentIdx < mRoute.Count - 1)
                {
                    mCurrentEdge = mRoute[mCurrentIdx].CalcEdge(mRoute[mCurrentIdx + 1]);
                }

                if (mCurrentIdx >= target_idx)
                {
                    //  進行時は目的地を超えたら終了
                    isEnd = true;
                }
            }
            else
            {
                //  後退時は初期位置が終端なので、経由してたら終端
                isEnd = true;
            }
        }
        
        //  位置を返す
        return next_pos;
    }

    public Vector3 CalcNextPos(float spd, out bool isEnd)
    {
        return CalcNextPos(spd, mRoute.Count - 1, out isEnd);
    }

    /// <summary>
    /// Checks each consecutive edge along its smoothed path; with fewer than two nodes returns pos
    /// unchanged.
    /// </summary>
    public Vector3 CalcNearestRailPosition(Vector3 pos)
    {
        var min_dist = float.MaxValue;
        var ret_pos = pos;

        for (var i = 0; i < mRoute.Count-1; i++)
        {
            var from = mRoute[i];
            var to = mRoute[i + 1];

            float sqr_mag;
            // CalcNearPos returns squared world distances, which are compared here.
            var cur_pos = from.CalcEdge(to).CalcNearPos(pos, out sqr_mag);

            if (sqr_mag < min_dist)
            {
                min_dist = sqr_mag;
                ret_pos = cur_pos;
            }
        }
        return ret_pos;
    }

    public int GetCurrentIdx()
    {
        return mCurrentIdx;
    }

    public int GetEndIdx()
    {
        return mRoute.Count - 1;
    }
}
