/*
 * Tests SoldanexGraph routing, nearest-node and grid snapping, and SoldanexGraphRider movement
 * along edges. Node and Edge add children to the graph and register them as the editor does. Wake
 * must be called last, after every node and edge exists. Each edge's control list mCp holds zero
 * vectors at both ends with any mid points between them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GraphTests : WorldTest
{
    readonly SoldanexGraph mGraph;

    // The graph is built inactive, as a scene holds it: nodes registered by the editor's Reflesh, edges
    // added to both ends; Wake() activates it so its Awake runs as on scene load.
    public GraphTests()
    {
        var root = new GameObject("Graph");
        root.SetActive(false);
        // AddComponent on an inactive object defers Awake until the object is activated, which is
        // what Wake relies on.
        mGraph = root.AddComponent<SoldanexGraph>();
    }

    SoldanexNode Node(string name, float x, float z)
    {
        var go = new GameObject(name);
        go.transform.SetParent(mGraph.transform);
        go.transform.position = new Vector3(x, 0, z);
        var node = go.AddComponent<SoldanexNode>();
        node.Reflesh();
        return node;
    }

    void Edge(SoldanexNode from, SoldanexNode to, params Vector3[] mids)
    {
        var go = new GameObject(from.name + to.name);
        go.transform.SetParent(mGraph.transform);
        var edge = go.AddComponent<SoldanexEdge>();
        edge.mFrom = from;
        edge.mTo = to;
        edge.mCp = new List<Vector3> { Vector3.zero };
        edge.mCp.AddRange(mids);
        edge.mCp.Add(Vector3.zero);
        // CheckNode runs only after mFrom, mTo and mCp are all set.
        edge.CheckNode();
        mGraph.mEdgeList.Add(edge);
        // The edge is registered on both of its nodes, so a node can leave through an edge
        // whichever way it points, as the reversed-edge tests need.
        from.AddEdge(edge);
        to.AddEdge(edge);
    }

    void Wake() => mGraph.gameObject.SetActive(true);

    [Fact]
    public void IsCanRoute_FindsShortestRouteAndRailRiderReachesTargetAlongCurve()
    {
        var a = Node("A", 0, 0); var b = Node("B", 5, 0); var c = Node("C", 10, 0); var d = Node("D", 5, 8);
        Edge(a, b); Edge(b, c, new Vector3(7.5f, 0, -2)); Edge(a, d); Edge(d, c);
        Wake();

        // A-B-C runs about 11.4 long through the bend at (7.5,0,-2), while A-D-C is about 9.43 +
        // 9.43 = 18.9. A null heuristic therefore gives A, B, C.
        Assert.True(mGraph.IsCanRoute(a, c, null, out var route));
        Assert.Equal(new[] { a, b, c }, route);
        // From (6,0,6), D is about 2.24 away and B about 6.08, so D is the nearest node.
        Assert.Same(d, mGraph.FindNearestNode(new Vector3(6, 0, 6)));
        // With no config, each axis snaps to the unit grid: 1.4 goes to 1 and 2.6 goes to 3.
        Assert.Equal(new Vector3(1, 0, 3), mGraph.CalcNearGridPosition(new Vector3(1.4f, 0, 2.6f)));

        var rider = SoldanexGraphRider.GenRailRider(mGraph, 0);
        bool isEnd = false;
        Vector3 pos = Vector3.zero;
        float minZ = 0;
        // The loop is capped at 1000 calls, so a rider that never ends fails the assertion instead
        // of hanging.
        for (int i = 0; i < 1000 && !isEnd; ++i)
        {
            pos = rider.CalcNextPos(0.1f, 2, out isEnd);
            minZ = Mathf.Min(minZ, pos.z);
        }
        Assert.True(isEnd);
        Assert.Equal(c.transform.position, pos, Near);
        // The lowest z the rider reaches is about -2, which shows the path passes through the bend
        // point instead of cutting inside it.
        Assert.InRange(minZ, -2.01f, -1.95f); // the smoothed edge passes through its control point
    }

    [Fact]
    public void IsCanRoute_WithDistanceHeuristicKeepsShortestRoute_UnreachableFails_SelfIsOneEntry()
    {
        var s = Node("S", 0, 0); var m = Node("M", 5, 0); var t = Node("T", 10, 0); var x = Node("X", 0, 20);
        Edge(s, m); Edge(m, t); Edge(s, t, new Vector3(5, 0, 3)); // direct but longer (11.7 against 10)
        Wake();
        // The heuristic is the straight-line distance between nodes. It does not exceed the real
        // path length here, so the shortest route S, M, T survives.
        HeulisticCost dist = (l, r) => (l.transform.position - r.transform.position).magnitude;

        Assert.True(mGraph.IsCanRoute(s, t, dist, out var route));
        Assert.Equal(new[] { s, m, t }, route);
        // X has no edges, so the search fails and the route comes back null.
        Assert.False(mGraph.IsCanRoute(s, x, dist, out route));
        Assert.Null(route);
        // When start and goal are the same node, the route is that single node.
        Assert.True(mGraph.IsCanRoute(m, m, null, out route));
        Assert.Equal(new[] { m }, route);
    }

    [Fact]
    public void RailRider_StopsOnTargetNodeThenRidesReversedEdgeToTheEnd()
    {
        var a = Node("A", 0, 0); var b = Node("B", 4, 0); var c = Node("C", 4, 6);
        Edge(a, b); Edge(c, b); // the second edge points against the rail
        Wake();

        var rider = SoldanexGraphRider.GenRailRider(mGraph, 0);
        var pos = rider.CalcNextPos(3f, 1, out var isEnd);
        Assert.False(isEnd);
        // A-B is 4 long. The second 3-unit step would overshoot to 6, but the rider stops exactly
        // on B and reports isEnd.
        pos = rider.CalcNextPos(3f, 1, out isEnd); // crosses B: stops on it
        Assert.True(isEnd);
        Assert.Equal(b.transform.position, pos, Near);
        Assert.True(rider.IsReachAtIdx(1));
        rider.CalcNextPos(-1f, out isEnd); // backing past the edge's start ends the ride there
        Assert.True(isEnd);

        // Leaving B forward by 1 along the C-to-B edge gives (4,0,1), measured from B even though
        // the edge was defined from C.
        pos = rider.CalcNextPos(1f, out isEnd);
        Assert.False(isEnd);
        Assert.Equal(new Vector3(4, 0, 1), pos, Near);
        // At most 10 more steps are taken. The remaining 5 units reach C, where both isEnd and
        // IsEnd() hold.
        for (int i = 0; i < 10 && !isEnd; ++i) pos = rider.CalcNextPos(1f, out isEnd);
        Assert.True(isEnd && rider.IsEnd());
        Assert.Equal(c.transform.position, pos, Near);
    }

    [Fact]
    public void RailRider_GetCurrentPosOnReversedEdgeIsWhereItRode()
    {
        var a = Node("A", 0, 0); var b = Node("B", 0, 6);
        Edge(b, a);
        Wake();
        var rider = SoldanexGraphRider.GenRailRider(mGraph, 0);
        // On an edge defined from B to A and ridden from A, GetCurrentPos must equal the position
        // CalcNextPos just returned.
        Assert.Equal(rider.CalcNextPos(2.7f, out _), rider.GetCurrentPos(), Near);
    }

    [Fact]
    public void CalcNearestRailPosition_OnCurvedEdgeReachesItsFarEnd()
    {
        var a = Node("A", 0, 0); var c = Node("C", 10, 0);
        Edge(a, c, new Vector3(5, 0, 5));
        Wake();
        var rider = SoldanexGraphRider.GenRailRider(mGraph, 0);
        // The far end C projects onto itself, and (5,0,6), just beyond the bend, projects onto the
        // bend point (5,0,5).
        Assert.Equal(c.transform.position, rider.CalcNearestRailPosition(c.transform.position), Near);
        Assert.Equal(new Vector3(5, 0, 5), rider.CalcNearestRailPosition(new Vector3(5, 0, 6)), Near); // on the bend
    }

    [Fact]
    public void CalcNearGridPosition_SnapsWithShiftOnWorldGridOrOnScaledLocalGrid()
    {
        var config = ScriptableObject.CreateInstance<SoldanexGraphConfig>();
        config.mGridLength = 2f;
        config.mGridShift = 0.5f;
        mGraph.mConfig = config;
        // Grid points lie at 0.5 + 2k on every axis. So 1.2 goes to 0.5 (0.7 away against 1.3), 0
        // goes to 0.5, and -3.1 goes to -3.5, y included.
        Assert.Equal(new Vector3(0.5f, 0.5f, -3.5f), mGraph.CalcNearGridPosition(new Vector3(1.2f, 0, -3.1f)));

        config.mGridLength = 1f;
        config.mGridShift = 0f;
        config.mIsUseLocal = true;
        mGraph.transform.position = new Vector3(10, 0, 0);
        mGraph.transform.localScale = Vector3.one * 2;
        // The local grid uses origin (10,0,0) and scale 2. In local units, x 13.1 becomes 1.55,
        // which rounds to 2 and maps back to world 14. z 2.9 becomes 1.45, which rounds to 1 and
        // maps back to 2.
        Assert.Equal(new Vector3(14, 0, 2), mGraph.CalcNearGridPosition(new Vector3(13.1f, 0, 2.9f)), Near);
        // The world grid length is the local length 1 times the scale 2.
        Assert.Equal(2f, mGraph.GetGridLengthWorld());

        mGraph.transform.localScale = new Vector3(2, 1, 2);
        mGraph.GetGridLengthWorld();
        // A non-uniform scale gives no single world grid length, so GetGridLengthWorld logs a
        // warning.
        Assert.Contains(Host.logs, l => l.type == LogType.Warning && l.message.Contains("not uniform"));
    }

    /// <summary>
    /// Vectors count as equal within 1e-4. The constant hash keeps hashing from separating
    /// near-equal vectors, so only Equals decides.
    /// </summary>
    static readonly Vec3Comparer Near = new Vec3Comparer();

    class Vec3Comparer : IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-4f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
