/*
 * Exercises the pooling layer through an engine host. A manager creates, finds and destroys named
 * groups parented under itself. Groups own pools built either from a registered resource path,
 * which load asynchronously, or from a live object, which is loaded at once. A cycling pool reuses
 * a live instance once its cap is reached. The Poolable component counts enter and exit callbacks
 * so each test can check when the pool fires them. Destruction is deferred, so tests run a frame
 * before checking that a destroyed object compares equal to null.
 */
using System.Linq;
using BelmeZa;
using UnityEngine;
using Xunit;

public class PoolTests : EngineTest
{
    /// <summary>
    /// An exit count of 1 after the first GetInstance shows that OnExitPool fires on hand-out, and
    /// the enter count after a release shows that OnEnterPool fires on return.
    /// </summary>
    public class Poolable : MonoBehaviour, IPoolableObject
    {
        public int m_Exits, m_Enters;
        public void OnEnterPool() { m_Enters++; }
        public void OnExitPool() { m_Exits++; }
    }

    /// <summary>
    /// Registers a template object under the path in the test resource table and adds Poolable, so
    /// that pooled copies carry the counters; it runs before any pool asks for that path.
    /// </summary>
    static GameObject Prefab(string aPath)
    {
        GameObject prefab = new GameObject(aPath);
        Resources.Register(aPath, prefab);
        prefab.AddComponent<Poolable>();
        return prefab;
    }

    [Fact]
    public void TheGameStartCreatesTheManagers()
    {
        // No manager exists before the host starts; starting the host with the pool assembly is
        // what instantiates it.
        Assert.False(PoolManager.IsInstantiated);
        EngineHost.Start(typeof(PoolManager).Assembly);
        Assert.True(PoolManager.IsInstantiated);
    }

    [Fact]
    public void PoolManagerMakesKeepsAndDestroysGroups()
    {
        PoolManager manager = PoolManager.Instance;
        PoolGroup group = manager.GetPoolGroup("FX");
        Assert.Same(manager.transform, group.transform.parent);
        Assert.Equal("FX", group.Name);
        Assert.Same(group, manager.GetPoolGroup("FX"));
        Assert.True(manager.HasPoolGroup("FX"));

        manager.DestroyPoolGroup(group);
        Assert.False(manager.HasPoolGroup("FX"));
        // After a group is destroyed, GetPoolGroup makes a fresh group rather than reviving the
        // old one, so the string overload below destroys that new group.
        Assert.NotSame(group, manager.GetPoolGroup("FX"));
        manager.DestroyPoolGroup("FX");
        // Destruction takes effect only after a frame, so the engine's null comparison becomes
        // true only after RunFrame.
        EngineHost.RunFrame();
        Assert.True(group == null);

        // Null, empty and unknown arguments to DestroyPoolGroup do not throw, while an empty name
        // passed to GetPoolGroup does; by the end the log must hold exactly four manager warnings.
        manager.DestroyPoolGroup((PoolGroup)null);
        manager.DestroyPoolGroup("");
        manager.DestroyPoolGroup("Unknown");
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => manager.GetPoolGroup(""));
        Assert.Equal(4, m_Log.Count(l => l.StartsWith("Warning: [BelmeZa.PoolManager]")));
    }

    [Fact]
    public void PoolsHandOutAndTakeBackParkedCopies()
    {
        PoolGroup group = PoolManager.Instance.GetPoolGroup("Mobs");
        RData reference = new RData { name = "Mob", path = "Prefabs/Mob" };
        Prefab(reference.path);
        // A pool built from a resource reference starts unloaded and returns null from GetInstance
        // until Load finishes, which RunUntil waits for within a bound of 5.
        IPool fromReference = group.AddPool(reference, 2, null);
        Assert.False(fromReference.IsLoaded);
        Assert.Null(fromReference.GetInstance());
        fromReference.Load();
        EngineHost.RunUntil(() => fromReference.IsLoaded, 5);
        Assert.True(fromReference.IsLoaded);
        // A preload count of 2 creates two parked copies under the group; passing true to
        // GetComponentsInChildren counts the inactive ones too.
        Assert.Equal(2, group.GetComponentsInChildren<Poolable>(true).Length);

        GameObject original = new GameObject("Bullet", typeof(Poolable));
        // A pool built from a live object is loaded immediately, and its option parks copies at
        // (0, -100, 0); HasSameOption compares the whole option, so a different bool and position
        // make it differ.
        IPool fromObject = group.AddPool(original, 1, new PoolOption(typeof(Pool), false, new Vector3(0, -100, 0)));
        Assert.True(fromObject.IsLoaded);
        Assert.True(fromObject.HasSameOption(new PoolOption(typeof(Pool), false, new Vector3(0, -100, 0))));
        Assert.False(fromObject.HasSameOption(new PoolOption(typeof(Pool), true, Vector3.zero)));

        Transform parent = new GameObject("Parent").transform;
        // Hand-out applies the given position, rotation, scale and parent and activates the copy;
        // with a preload of 1, the second and third requests create new copies.
        GameObject first = fromObject.GetInstance(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), new Vector3(2, 2, 2), parent);
        Assert.True(first.activeSelf);
        Assert.Same(parent, first.transform.parent);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.position);
        Assert.Equal(new Vector3(2, 2, 2), first.transform.localScale);
        Assert.Equal(1, first.GetComponent<Poolable>().m_Exits);
        GameObject second = fromObject.GetInstance(true, parent);
        Assert.NotSame(first, second);
        GameObject third = fromObject.GetInstance(Vector3.one, Quaternion.identity);
        Assert.Equal(Vector3.one, third.transform.position);
        Assert.True(fromObject.IsOwner(third));
        Assert.False(fromReference.IsOwner(third));

        // Release deactivates the copy, reparents it to the group, moves it to the park position
        // and fires OnEnterPool, and the next request hands back that same copy.
        fromObject.ReleaseInstance(first);
        Assert.False(first.activeSelf);
        Assert.Same(group.transform, first.transform.parent);
        Assert.Equal(new Vector3(0, -100, 0), first.transform.position);
        Assert.Equal(1, first.GetComponent<Poolable>().m_Enters);
        Assert.Same(first, fromObject.GetInstance(parent));

        // RetreiveAllInstances parks every copy still out; Clear then drops ownership and destroys
        // the copies, which shows only after the next frame.
        fromObject.RetreiveAllInstances();
        Assert.False(second.activeSelf || third.activeSelf);
        fromObject.Clear();
        Assert.False(fromObject.IsOwner(second));
        EngineHost.RunFrame();
        Assert.True(second == null);
    }

    [Fact]
    public void CyclingPoolHandsBackALiveInstanceOnceItsCapIsReached()
    {
        PoolGroup group = PoolManager.Instance.GetPoolGroup("FX");
        RData reference = new RData { name = "Spark", path = "FX/Spark" };
        Prefab(reference.path);
        // Preloads 3 copies with a cycling option whose int argument is 2; group.Load loads every
        // pool in the group and calls back once all are done.
        DynamicCyclingPool pool = (DynamicCyclingPool)group.AddPool(reference, 3, new DynamicCyclingPoolOption(typeof(DynamicCyclingPool), true, 2, Vector3.zero));
        bool ready = false;
        group.Load(g => ready = true);
        Assert.True(EngineHost.RunUntil(() => ready, 5));
        Assert.Equal(3, pool.GetAllAvailableInstance().Count);

        // With CurrentCap at 2 and two copies out, a third request returns the first copy handed
        // out instead of a parked one, so it stays active and its exit count reaches 2.
        pool.CurrentCap = 2;
        GameObject first = group.GetInstance(reference);
        GameObject second = group.GetInstance(reference);
        Assert.Same(first, group.GetInstance(reference));
        Assert.True(first.activeSelf);
        Assert.Equal(2, first.GetComponent<Poolable>().m_Exits);

        // Raising the cap to 3 lets a parked copy go out; after it is released through the group,
        // one copy is counted as available.
        pool.CurrentCap = 3;
        GameObject third = group.GetInstance(reference);
        Assert.NotSame(first, third);
        Assert.NotSame(second, third);
        group.ReleaseInstance(third);
        Assert.Single(pool.GetAllAvailableInstance());
    }
}
