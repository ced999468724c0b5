/*
 * Exercises the arrow and follower components. TransformLinker and TargetArrow draw a raised arc
 * plus a separate tip between two ends, and TransformTrace keeps an object at a fixed offset from
 * a target. Each test builds an arrow from ArrowPrefab and sets its ends. It then advances frames
 * with Host.Step and reads back the LineRenderer positions of the "Line" and "Tip" children.
 */
using UnityEngine;

public class FollowerTests : WorldTest
{
    // The arrow prefab as the editor holds it: TargetArrow (and TransformLinker) with its "Line" and "Tip" children.
    static GameObject ArrowPrefab(bool linked = true)
    {
        // Only one component type is passed in. The linked variant is reached through
        // GetComponent<TransformLinker> in the tests and the unlinked one through
        // GetComponent<TargetArrow>.
        var prefab = Host.NewPrefab("Arrow", linked ? typeof(TransformLinker) : typeof(TargetArrow));
        foreach (var name in new[] { "Line", "Tip" })
        {
            var child = new GameObject(name, typeof(LineRenderer));
            child.transform.SetParent(prefab.transform);
        }
        return prefab;
    }

    /// <summary>
    /// Transform.Find returns null for an unknown child, so a wrong name ends in a
    /// NullReferenceException here rather than in a failed assertion.
    /// </summary>
    static LineRenderer Line(GameObject arrow, string name) => arrow.transform.Find(name).GetComponent<LineRenderer>();

    [Fact]
    public void LinkedArrowArcAndTipFollowTheEnds_TraceFollowsItsTarget()
    {
        var arrow = Object.Instantiate(ArrowPrefab());
        var from = new GameObject("From").transform;
        var to = new GameObject("To").transform;
        from.position = new Vector3(1, 0, 0);
        to.position = new Vector3(11, 0, 0);
        arrow.GetComponent<TransformLinker>().SetFromTo(from, to);
        var tracer = new GameObject("Tracer").AddComponent<TransformTrace>();
        tracer.SetTraceTrans(to, new Vector3(0, 1, 0));
        Host.Step();

        // The arrow root sits on the from end and the line points are local to it. The line
        // therefore starts at zero and the tip ends at (11,0,0) - (1,0,0) = (10,0,0).
        Assert.Equal(from.position, arrow.transform.position);
        Assert.Equal(Vector3.zero, Line(arrow, "Line").GetPosition(0));
        Assert.Equal(new Vector3(10, 0, 0), Line(arrow, "Tip").GetPosition(0));
        // The tracer sits at the target plus its offset: (11,0,0) + (0,1,0).
        Assert.Equal(new Vector3(11, 1, 0), tracer.transform.position);

        // After the target moves to (1,0,5), a single Step moves the tip to (1,0,5) - (1,0,0) =
        // (0,0,5) and the tracer to (1,1,5), so both follow every frame and not only at SetFromTo.
        to.position = new Vector3(1, 0, 5);
        Host.Step();
        Assert.Equal(new Vector3(0, 0, 5), Line(arrow, "Tip").GetPosition(0));
        Assert.Equal(new Vector3(1, 1, 5), tracer.transform.position);
    }

    [Fact]
    public void TargetArrow_LineStopsWhereTheTipBeginsOnTheRaisedArc_DotsRunAlongIt()
    {
        var arrow = Object.Instantiate(ArrowPrefab(false)).GetComponent<TargetArrow>();
        // The height is set before SetFromTo. The assertions below read the arc without any Step,
        // so SetFromTo draws it at once.
        arrow.SetKeyPointHeight(2);
        arrow.SetFromTo(Vector3.zero, new Vector3(10, 0, 0));
        var line = Line(arrow.gameObject, "Line");
        var tip = Line(arrow.gameObject, "Tip");

        // There are 21 points, that is 20 segments. The last point equals the tip's second point,
        // whose x lies between 9 and 9.99, so the line ends just short of the far end at x = 10,
        // where the tip takes over.
        Assert.Equal(21, line.positionCount);
        Assert.Equal(tip.GetPosition(1), line.GetPosition(20));
        Assert.InRange(tip.GetPosition(1).x, 9f, 9.99f);
        Assert.InRange(line.GetPosition(10).y, 1.4f, 1.5f); // the arc rises toward the key points (height 2)

        arrow.SetDotLinker(new GameObject("Dot", typeof(ParticleSystem)));
        Assert.False(line.enabled);
        // The Line and Tip children come first, so dot k is child 2 + k.
        Assert.Equal(22, arrow.transform.childCount);
        var dot5 = arrow.transform.GetChild(2 + 5);
        Assert.True((dot5.localPosition - line.GetPosition(5)).magnitude < 1e-3f); // dots evenly spaced on the line
        var before = dot5.localPosition.x;
        Host.Step();
        // After one Step, dot 5 has moved toward larger x, so the dots drift along the arc toward
        // the tip while the arrow stays alive.
        Assert.True(arrow != null && dot5.localPosition.x > before);
    }

    [Fact]
    public void TransformLinker_DrawsAtOnceToAPoint_AndRemovesItselfWhenItsEndIsGone()
    {
        var arrow = Object.Instantiate(ArrowPrefab());
        var from = new GameObject("From").transform;
        from.position = new Vector3(0, 0, 2);
        // With a point as the far end, the tip is drawn without a Step: (0,0,6) - (0,0,2) =
        // (0,0,4).
        arrow.GetComponent<TransformLinker>().SetFromTo(from, new Vector3(0, 0, 6));
        Assert.Equal(new Vector3(0, 0, 4), Line(arrow, "Tip").GetPosition(0));

        Object.Destroy(from.gameObject);
        // Two steps are given: one for the destroyed end to disappear and one for the linker to
        // notice it and destroy its own object. Unity's overloaded == then reports the arrow as
        // null.
        Host.Step();
        Host.Step();
        Assert.True(arrow == null);
    }

    [Fact]
    public void TransformLinker_LinkedThenPointedAtAPoint_DrawsAtOnceAndStays()
    {
        var arrow = Object.Instantiate(ArrowPrefab());
        var linker = arrow.GetComponent<TransformLinker>();
        var from = new GameObject("From").transform; // at the origin
        linker.SetFromTo(from, new GameObject("To").transform);
        Host.Step();
        // The far end switches from a Transform to a fixed point. The tip is redrawn at once at
        // (0,0,6) because from is at the origin, and the later Step must leave the arrow alive
        // even though it has no Transform far end.
        linker.SetFromTo(from, new Vector3(0, 0, 6));
        Assert.Equal(new Vector3(0, 0, 6), Line(arrow, "Tip").GetPosition(0));
        Host.Step();
        Assert.True(arrow != null);
    }
}
