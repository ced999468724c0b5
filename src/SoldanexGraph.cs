/*
 * Holds a graph of nodes and edges. Nodes are kept in a list whose positions match each node's
 * mNodeIndex, and in a map keyed by hierarchy path that Awake builds. Routes are found with A*
 * over edge lengths and returned as index or node lists. Rail helpers treat the node list itself
 * as one ordered path. Grid helpers snap and scale positions using the config, falling back to a
 * default instance.
 */
using System.Collections.Generic;
using MelnoTix.Core.Collections;
using UnityEngine;

public class SoldanexGraph : MonoBehaviour
{
    /// <summary>
    /// A node's position here must equal its mNodeIndex, because routing and rail stepping index
    /// this list by it; AddNode keeps them in step.
    /// </summary>
    public List<SoldanexNode> mNodeList = new List<SoldanexNode>();
    public List<SoldanexEdge> mEdgeList = new List<SoldanexEdge>();
    /// <summary>
    /// Filled only in Awake, so nodes added later are not found by path; on duplicate paths the
    /// first node keeps the key.
    /// </summary>
    private Dictionary<string, SoldanexNode> mNodeMap = new Dictionary<string, SoldanexNode>();
    public SoldanexGraphConfig mConfig;
    private SoldanexGraphConfig mDefaultConfig;

    private void Awake()
    {
        // Edges get their graph before any node is initialized.
        for (var i = 0; i < mEdgeList.Count; i++)
        {
            mEdgeList[i].Init(this);
        }

        for (var i = 0; i < mNodeList.Count; i++)
        {
            var node = mNodeList[i];
            string path;
            node.RecursiveFindManager(out path);
            if (!mNodeMap.ContainsKey(path))
                mNodeMap.Add(path, mNodeList[i]);
            else if (SoldanexDebug.isDevelop)
                Debug.LogWarning("Duplicate SoldanexNode hierarchPath: " + path, this);

            node.Init();
        }
    }

    public void AddNode(string hierarchyPath, SoldanexNode node)
    {
        // The index is the count before adding, so the third node added gets 2.
        node.SetNodeIndex(mNodeList.Count);
        mNodeList.Add(node);
    }

    public SoldanexNode GetGraphNode(int nodeIndex)
    {
        // Returns null for an index at or past the end.
        if (nodeIndex < mNodeList.Count)
            return mNodeList[nodeIndex];

        return null;
    }

    public SoldanexNode GetGraphNode(string hierarchyPath)
    {
        if (mNodeMap.ContainsKey(hierarchyPath))
            return mNodeMap[hierarchyPath];

        if (SoldanexDebug.isDevelop)
            Debug.LogWarning("Cannot find SoldanexNode hierarchPath: " + hierarchyPath);

        return null;
    }

    //  ノードが連続していておいかけてくるだけの配置で、
    //  直進の経路選択しかないパスがあればtrue
    public bool CalcIsRail()
    {
        // Example: 5 nodes and 4 edges give true.
        return (mNodeList.Count - mEdgeList.Count) == 1;
    }

    public List<SoldanexNode> GetRailOneWay()
    {
        // Returns the graph's own list, not a copy, in index order, which the rider walks as
        // consecutive stops.
        return mNodeList;
    }

    /// <summary>
    /// On success the route runs from src to target inclusive.
    /// </summary>
    public bool IsCanRoute(SoldanexNode src, SoldanexNode target, HeulisticCost heulistic, out List<SoldanexNode> route)
    {
        List<int> int_list;

        if (IsCanRoute(src.mNodeIndex, target.mNodeIndex, heulistic, out int_list))
        {
            route = int_list.ConvertAll(x => mNodeList[x]);
            return true;
        }

        route = null;
        return false;
    }

    public bool IsCanRoute(int sourceInd, int targetInd, HeulisticCost heulistic, out List<int> route)
    {
        // The open list is sorted by g + h, allowing equal keys, so index 0 is the best candidate.
        // gDic holds g-costs, parentMap back-links, and closed the finished nodes. With a null
        // heuristic this is a plain shortest-path search.
        var openList = new DuplicateKeySortedList<float, int>();
        var gDic = new Dictionary<int, float>();
        var parentMap = new Dictionary<int, int>();
        var closed = new List<int>();

        openList.Add(0.0f, sourceInd);
        // The source is its own parent, which ends the back-link walk.
        parentMap.Add(sourceInd, sourceInd);
        gDic.Add(sourceInd, 0.0f);

        while (openList.Count > 0)
        {
            //  Pop Min value
            var currentInd = openList.GetByIndex(0);
            // The key includes the heuristic; the g-cost carried into neighbours is kept in gDic.
            var currentCost = gDic[currentInd];

            openList.RemoveAt(0);
            closed.Add(currentInd);

            if (currentInd == targetInd)
            {
                // Walks parents from the target back to the source, then reverses: for 0→2→5 it
                // builds [5, 2], adds 0, and gives [0, 2, 5]. When src equals target the result is
                // [src].
                route = new List<int>();
                var current = targetInd;

                while (current != sourceInd)
                {
                    route.Add(current);
                    current = parentMap[current];
                }
                route.Add(sourceInd);
                route.Reverse();

                return true;
            }

            var currentNode = mNodeList[currentInd];

            foreach (var edge in currentNode.GetEdges())
            {
                var opponentInd = edge.GetOpponent(currentNode).mNodeIndex;
                var gCost = edge.CalcPathLength();

                if (closed.Contains(edge.GetOpponent(currentNode).mNodeIndex))
                    continue;

                var tentative_gScore = currentCost + gCost;

                var hCost = heulistic != null ? heulistic(mNodeList[opponentInd], mNodeList[targetInd]) : 0.0f;
                if (openList.ContainsValue(opponentInd))
                {
                    var preIndex = openList.IndexOfValue(opponentInd);
                    // Only a cheaper path replaces the old entry; its open-list key is recomputed
                    // with the new g.
                    if (tentative_gScore < gDic[opponentInd])
                    {
                        //Delete pre value
                        openList.RemoveAt(preIndex);

                        parentMap[opponentInd] = currentInd;
                        gDic[opponentInd] = tentative_gScore;
                        openList.Add(tentative_gScore + hCost, opponentInd);
                    }
                }
                else
                {
                    openList.Add(tentative_gScore + hCost, opponentInd);
                    gDic.Add(opponentInd, tentative_gScore);
                    parentMap.Add(opponentInd, currentInd);
                }
            }
        }

        // The open list emptied without reaching the target, so it is unreachable.
        route = null;
        return false;
    }

    public SoldanexNode FindNearestNode(Vector3 position)
    {
        var minDist = float.MaxValue;
        SoldanexNode nearest = null;
        // Compares squared world distances; returns null for an empty graph, and on a tie the
        // earlier node wins.
        foreach (var node in mNodeList)
        {
            float sqrDist = (position - node.transform.position).sqrMagnitude;
            if (sqrDist < minDist)
            {
                minDist = sqrDist;
                nearest = node;
            }
        }

        return nearest;
    }

    /// <summary>
    /// These step by list index, that is, along the rail order, and return null past either end.
    /// </summary>
    public SoldanexNode TryGetPrevNode(SoldanexNode node)
    {
        if (node.mNodeIndex >= 1)
        {
            return mNodeList[node.mNodeIndex - 1];
        }

        return null;
    }

    public SoldanexNode TryGetNextNode(SoldanexNode node)
    {
        if (node.mNodeIndex < mNodeList.Count - 1)
        {
            return mNodeList[node.mNodeIndex + 1];
        }

        return null;
    }

    public SoldanexGraphConfig GetConfig()
    {
        if (mConfig != null) return mConfig;
        // Without a config one default instance is made and kept.
        if (mDefaultConfig == null) mDefaultConfig = SoldanexGraphConfig.CreateDefault();
        return mDefaultConfig;
    }

    public bool IsGrid()
    {
        // Both branches read the same config flag.
        if (mConfig) return mConfig.mIsGrid;
        return GetConfig().mIsGrid;
    }

    public float GetGridLengthWorld()
    {
        var config = GetConfig();
        // In local mode the config length is in graph units, so it is converted with lossyScale.x:
        // length 1 at scale 2 gives 2 in world units. The warnings only log.
        if (config.GetIsUseLocal())
        {
            Vector3 scale = transform.lossyScale;

            if (scale.x != scale.y || scale.z != scale.x)
            {
                Debug.LogWarningFormat(
                    "Scale is not uniform. " +
                    "Graph's local grid length cannot be defined. " +
                    "scale:{0}", scale);
            }

            if (scale.x == 0.0f)
            {
                Debug.LogWarningFormat("Scale is zero. " +
                                       "Graph's local grid length cannot be defined. " +
                                       "scale:{0}", scale);
            }

            return config.GetGridLength() * scale.x;
        }
        return config.GetGridLength();
    }

    public float GetGridLengthLocal()
    {
        var config = GetConfig();
        // The reverse conversion: a world length of 1 at scale 2 gives 0.5 in local units.
        if (config.GetIsUseLocal())
        {
            return config.GetGridLength();
        }
        Vector3 scale = transform.lossyScale;

        if (scale.x != scale.y || scale.z != scale.x)
        {
            Debug.LogWarningFormat(
                "Scale is not uniform. " +
                "Graph's local grid length cannot be defined. " +
                "scale:{0}", scale);
        }

        if (scale.x == 0.0f)
        {
            Debug.LogWarningFormat("Scale is zero. " +
                                   "Graph's local grid length cannot be defined. " +
                                   "scale:{0}", scale);
        }

        return config.GetGridLength() / scale.x;
    }

    public Vector3 CalcNearGridPosition(Vector3 world_pos)
    {
        var config = GetConfig();
        // The same shift applies on all three axes; it is removed before snapping and added back
        // after.
        var grid_shift = config.GetGridShift() * Vector3.one;
        if (config.GetIsUseLocal())
        {
            // In local mode the snapping happens in the graph's own space, and the result is
            // converted back to world space.
            var local_pos = transform.InverseTransformPoint(world_pos);
            return transform.TransformPoint(
                SoldanexVec.GetNearGridCenter(local_pos - grid_shift, config.GetGridLength()) + grid_shift);
        }

        return SoldanexVec.GetNearGridCenter(world_pos - grid_shift, config.GetGridLength()) + grid_shift;

    }
}
