/*
 * A graph node component. It holds its position in the graph's node list, its edges, and its path
 * of names below the graph object. RecursiveFindManager finds the owning graph by walking up the
 * parents, and Reflesh uses it to register the node and clear its edges. Gizmos draw a cube one
 * world grid length wide, with the index shown when selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoldanexNode : MonoBehaviour
{
    /// <summary>
    /// Position in the graph's node list, set by SoldanexGraph.AddNode.
    /// </summary>
    public int mNodeIndex;
    private Dictionary<eDirection, SoldanexEdge> mDirectionEdge;
    private string mGraphNodePath;
    [SerializeField]
    private SoldanexGraph mGraph;
    [SerializeField]
    private List<SoldanexEdge> mEdges;

    private void Awake()
    {
    }

    private void Start()
    {
    }

    public void Init()
    {
    }

    public string GetGraphNodePath()
    {
        return mGraphNodePath;
    }

    public void SetNodeIndex(int index)
    {
        mNodeIndex = index;
    }

    public void AddEdge(SoldanexEdge edge)
    {
        // A duplicate edge is logged twice and ignored.
        if (mEdges.Contains(edge))
        {
            Debug.LogError("Node[" + gameObject + "] already has a edge key to Node[" + edge.GetOpponent(this).gameObject + "]");
            Debug.LogError("Node[" + mGraphNodePath + "] already has a edge key to Node[" + edge.GetOpponent(this).GetGraphNodePath() + "]");
            return;
        }
        mEdges.Add(edge);
    }

    /// <summary>
    /// Returns the first edge whose other end is opponent; otherwise it logs an error and returns
    /// null.
    /// </summary>
    public SoldanexEdge CalcEdge(SoldanexNode opponent)
    {
        foreach (var edge in mEdges)
        {
            if (edge.GetOpponent(this) == opponent)
            {
                return edge;
            }
        }
        Debug.LogErrorFormat(this, "Cannot include opponent in this. Edge count:{0}", mEdges.Count);

        return null;
    }

    public void Reflesh()
    {
        string path;
        var graph = RecursiveFindManager(out path);
        if (graph)
        {
            // Registration gives the node the next index; the edge list is cleared whether or not
            // a graph was found.
            graph.AddNode(path, this);
        }
        Debug.Log("reflesh node");

        mEdges = new List<SoldanexEdge>();
    }

    public SoldanexGraph RecursiveFindManager(out string path)
    {
        // Only parents are checked for a graph, and the graph object's own name is not part of the
        // path. With no graph ancestor, the path becomes empty and null is returned. Each call
        // overwrites mGraphNodePath.
        SoldanexGraph graph = null;
        var cur = transform;
        path = cur.gameObject.name;

        // Builds a path of names from below the nearest SoldanexGraph ancestor, e.g. "Rail/Node3".
        while (cur.parent)
        {
            var comp = cur.parent.GetComponent<SoldanexGraph>();
            if (comp)
            {
                graph = comp;
                break;
            }

            path = cur.parent.gameObject.name + "/" + path;
            cur = cur.parent;
        }

        if (graph == null)
        {
            path = "";
        }

        mGraphNodePath = path;

        return graph;
    }

    public List<int> GetLinkNodes()
    {
        return GetEdges().ConvertAll(x => x.GetOpponent(this).mNodeIndex);
    }

    public List<SoldanexEdge> GetEdges()
    {
        if (mEdges == null)
        {
            // The empty list is new each time, so adding to it does not change the node.
            return new List<SoldanexEdge>();
        }
        return mEdges;
    }

    public SoldanexGraph CalcHolder()
    {
        if (mGraph == null)
        {
            string path;
            mGraph = RecursiveFindManager(out path);
        }

        return mGraph;
    }

    void OnDrawGizmos()
    {
        DrawGizmo(false);
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmo(true);
    }

    private void DrawGizmo(bool isSelected)
    {
        Color color = mGraph.GetConfig().GetNodeColor();
        // Nodes are drawn more opaque when selected: alpha 0.4 against 0.2.
        Gizmos.color = new Color(color.r, color.g, color.b, isSelected ? 0.4f : 0.2f);
        Gizmos.DrawCube(transform.position, Vector3.one * mGraph.GetGridLengthWorld());
        Gizmos.DrawWireCube(transform.position, Vector3.one * mGraph.GetGridLengthWorld());

        if (isSelected)
        {
            SoldanexGizmos.DrawLabel(transform.position, mNodeIndex.ToString(), 10);
        }
    }
}
