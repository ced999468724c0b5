/*
 * Checks the attribute-driven field binding that InitCache performs, then the singleton bases and
 * the PoolObj pool. Panel and its base bind children, the component itself, a sibling, the parent
 * and indexed children through attributes. Broken mixes missing, optional and wrongly typed
 * targets to pin down which ones are logged as errors and which fields end up null. Each test
 * builds its own hierarchy.
 */
using System.Linq;
using UnityEngine;

public class BindingTests : WorldTest
{
    public class PanelBase : CacheBehaviour
    {
        [Child("Body")] Transform mBody; // private in the base class: bound by the walk up the class chain
        public Transform Body => mBody;
    }

    public class Panel : PanelBase
    {
        [Child("Body/Arm")] public GameObject mArm;
        [Me] public Panel mMe;
        [Brother("Sib")] public Transform mSib;
        [Parent] public Transform mParent;
        /// <summary>
        /// With format Slot{0:00} the test expects Slot01 and Slot02 to be found, each as its
        /// LineRenderer.
        /// </summary>
        [IdxChilds("Slot{0:00}", 2, true, 1)] public LineRenderer[] mSlots;
        /// <summary>
        /// No count is given here; the test expects both Item0 and Item1, in order.
        /// </summary>
        [IdxChilds("Item{0}")] public Transform[] mItems;
    }

    public class Broken : CacheBehaviour
    {
        [Child("Missing")] public Transform mMissing;
        [Child("Gone", false)] public Transform mOptional;
        /// <summary>
        /// Body exists but has no Rigidbody2D. The required field logs an error; the optional one
        /// below ends up null without an error.
        /// </summary>
        [Child("Body")] public Rigidbody2D mBodyRigid;
        [Child("Body", false)] public Rigidbody2D mOptionalRigid;
        [Child("Body")] public int mNotAnObject;
        /// <summary>
        /// Two slots are asked for but only Slot0 exists, so the array keeps length 2 with a null
        /// second entry, and an error is logged.
        /// </summary>
        [IdxChilds("Slot{0}", 2)] public Transform[] mSlots;
        [IdxChilds("Item{0}")] public Transform[] mItems;
    }

    public class Service { }
    public class Keeper : SingletonBehaviourCreateDontDestroy<Keeper> { }
    public class SceneOne : SingletonBehaviourInScene<SceneOne> { }

    public class Pooled : PoolObj<Pooled>
    {
        public int inits, sleeps;
        protected override void Init() => ++inits;
        protected override void Sleep() => ++sleeps;
        public static Pooled Pop() => PopImpl();
    }

    /// <summary>
    /// Makes a named child with the given components under parent, so a test can lay out its
    /// hierarchy.
    /// </summary>
    static Transform Child(Transform parent, string name, params System.Type[] components)
    {
        var t = new GameObject(name, components).transform;
        t.SetParent(parent);
        return t;
    }

    [Fact]
    public void InitCache_BindsChildMeBrotherParentAndIdxChildsFields()
    {
        var root = new GameObject("Root").transform;
        var panel = Child(root, "Panel", typeof(Panel)).GetComponent<Panel>();
        var sib = Child(root, "Sib");
        var body = Child(panel.transform, "Body");
        var arm = Child(body, "Arm");
        var slot1 = Child(panel.transform, "Slot01", typeof(LineRenderer));
        var slot2 = Child(panel.transform, "Slot02", typeof(LineRenderer));
        var items = new[] { Child(panel.transform, "Item0"), Child(panel.transform, "Item1") };

        Assert.True(panel.InitCache());
        Assert.Same(body, panel.Body);
        Assert.Same(arm.gameObject, panel.mArm);
        Assert.Same(panel, panel.mMe);
        Assert.Same(sib, panel.mSib);
        Assert.Same(root, panel.mParent);
        Assert.Equal(new[] { slot1.GetComponent<LineRenderer>(), slot2.GetComponent<LineRenderer>() }, panel.mSlots);
        Assert.Equal(items, panel.mItems);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Error);
    }

    [Fact]
    public void InitCache_ReportsMissingRequiredChildrenAndComponentsOnly_ClearsUnfoundComponents()
    {
        var broken = new GameObject("Broken").AddComponent<Broken>();
        Child(broken.transform, "Body");
        Child(broken.transform, "Slot0");
        // This value is set before InitCache, and binding replaces it because Body has no
        // Rigidbody2D.
        broken.mOptionalRigid = new GameObject("Old").AddComponent<Rigidbody2D>();

        broken.InitCache();
        Assert.Null(broken.mMissing);
        Assert.Null(broken.mOptional);
        Assert.Null(broken.mBodyRigid);
        // The comparison uses Unity's overloaded == on the typed field.
        Assert.True(broken.mOptionalRigid == null);
        Assert.Equal(2, broken.mSlots.Length);
        Assert.Null(broken.mSlots[1]);
        Assert.Empty(broken.mItems);
        var errors = Host.logs.Where(l => l.type == LogType.Error).Select(l => l.message).ToList();
        Assert.Equal(5, errors.Count); // Missing, Body's Rigidbody2D, the int field, Slot1, no Item
        Assert.Contains(errors, e => e.Contains("Missing"));
        Assert.DoesNotContain(errors, e => e.Contains("Gone"));
    }

    [Fact]
    public void Singletons_KeepOneInstance_DontDestroyOneIsRemadeAfterDestroy_SceneOneIsClaimedByFirstAwake()
    {
        Assert.Same(Singleton<Service>.gi(), Singleton<Service>.GetInstance());

        var keeper = Keeper.gi();
        Assert.Same(keeper, Keeper.Instance);
        Assert.Equal(typeof(Keeper).ToString(), keeper.name);
        Assert.True(Host.IsDontDestroyOnLoad(keeper.gameObject));
        // After the object is destroyed and a step passes, gi() makes a fresh keeper instead of
        // returning the destroyed one.
        Object.Destroy(keeper.gameObject);
        Host.Step();
        Assert.True(Keeper.gi() != keeper && Keeper.gi() != null);

        Assert.False(SceneOne.HasInstance());
        Assert.Null(SceneOne.gi());
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("is null"));
        // The first SceneOne to wake claims the instance; the second does not replace it.
        var first = new GameObject("A").AddComponent<SceneOne>();
        new GameObject("B").AddComponent<SceneOne>();
        Assert.Same(first, SceneOne.gi());
    }

    [Fact]
    public void PoolObj_PopsInstancesOfTheOriginalUnderItsParent_PooledOnesAreReused()
    {
        // ClearPool is static, so pooled objects left by other tests are dropped first.
        Pooled.ClearPool();
        var parent = new GameObject("Pools").transform;
        Pooled.SetOriginal(Host.NewPrefab("Pooled", typeof(Pooled)), parent);

        var a = Pooled.Pop();
        Assert.Same(parent, a.transform.parent);
        Assert.True(a.gameObject.activeSelf);
        Pooled.Pool(a);
        Assert.Same(a, Pooled.Pop());
        // Each pop calls Init and each pool calls Sleep: two pops and one pool give (2, 1).
        Assert.Equal((2, 1), (a.inits, a.sleeps));
        // With a out of the pool, the next pop makes a new instance.
        Assert.NotSame(a, Pooled.Pop());

        Pooled.SetOriginal(null);
        Assert.Contains(Host.logs, l => l.type == LogType.Error);
    }
}
