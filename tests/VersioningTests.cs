/*
 * Tests census and template loading from an in-memory loader. TableLoader answers paths from a
 * dictionary, records each request as path@version, and can hold answers in a queue to test
 * parallel loading. Item builds census entries as JSON strings and LoadCensus loads them,
 * asserting success. CensusCache and TemplateManager are singletons cleared in the constructor.
 * Library logging is captured by a log4net memory appender whose configuration is reset in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using FullSerializer;
using log4net.Appender;
using log4net.Config;
using Xunit;

/// <summary>
/// A template subtype with one JSON field, hp; BossTemplate derives from it so that the tests can
/// check exact-type filtering.
/// </summary>
public class MobTemplate : Template
{
    [fsProperty("hp")] public int Hp;
}

public class BossTemplate : MobTemplate
{
}

/// <summary>Answers from a table of JSON by path; held answers wait until Release.</summary>
public class TableLoader : JSONLoader
{
    public readonly Dictionary<string, string> m_Json = new Dictionary<string, string>();
    public readonly List<string> m_Asked = new List<string>();
    public readonly Queue<Action> m_Held = new Queue<Action>();
    public bool m_Hold;

    public TableLoader(string aBasePath = null) : base(aBasePath) { }

    /// <summary>
    /// Records every request, even for paths missing from the table, where TryGetValue leaves json
    /// null and the callback receives null. With m_Hold set, the callback waits in m_Held until the
    /// test runs it.
    /// </summary>
    protected override void LoadImpl(string aPath, int aVersion, Action<string> aCallback)
    {
        m_Asked.Add(aPath + "@" + aVersion);
        string json;
        m_Json.TryGetValue(aPath, out json);
        if (m_Hold) m_Held.Enqueue(() => aCallback(json));
        else aCallback(json);
    }

    /// <summary>
    /// Exposes the protected IsLocalPath check so the tests can call it.
    /// </summary>
    public bool IsLocal(string aPath) { return IsLocalPath(aPath); }
}

public class VersioningTests : IDisposable
{
    readonly MemoryAppender m_LibraryLog = new MemoryAppender();

    public VersioningTests()
    {
        // Routes the template assembly's log4net repository to the memory appender, so the tests
        // can read its rendered messages.
        BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(TemplateManager).Assembly), m_LibraryLog);
        CensusCache.Instance.Clear();
        TemplateManager.Instance.TemplateCache.Clear();
    }

    public void Dispose()
    {
        log4net.LogManager.GetRepository(typeof(TemplateManager).Assembly).ResetConfiguration();
    }

    static string Item(string aId, string aPath, string aCName, string aType = "TEMPLATE", bool aArchived = false, int aVersion = 1)
    {
        return "{\"id\":\"" + aId + "\",\"path\":\"" + aPath + "\",\"version\":" + aVersion + ",\"canonicalName\":\"" + aCName +
            "\",\"type\":\"" + aType + "\",\"archived\":" + (aArchived ? "true" : "false") + "}";
    }

    static void LoadCensus(TableLoader aLoader, params string[] aItems)
    {
        // Stores the census under the loader's base path, since requests are prefixed with it, and
        // loads it as version 3. The table answers synchronously when not holding, so result is
        // already set when asserted.
        aLoader.m_Json[aLoader.BasePath + "census.json"] = "{\"elements\":[" + string.Join(",", aItems) + "]}";
        bool? result = null;
        CensusLoadingUtils.Load("census.json", 3, aLoader, r => result = r);
        Assert.True(result);
    }

    [Fact]
    public void CensusLoadFillsTheCacheOrSaysFalse()
    {
        TableLoader loader = new TableLoader();
        LoadCensus(loader, Item("a", "mobs/a.json", typeof(MobTemplate).FullName));
        Assert.Equal(new[] { "census.json@3" }, loader.m_Asked);
        Assert.Equal("mobs/a.json", CensusCache.Instance.Get("a").Path);

        // Malformed census JSON makes Load report false and logs the raw text, while an empty
        // path, a null loader or a null callback throws.
        loader.m_Json["broken.json"] = "{ not json";
        bool? result = null;
        CensusLoadingUtils.Load("broken.json", 1, loader, r => result = r);
        Assert.False(result);
        Assert.Contains(m_LibraryLog.GetEvents(), e => e.RenderedMessage == "Failed to parse loaded census JSON ('{ not json').");

        Assert.Throws<ArgumentNullException>(() => CensusLoadingUtils.Load("", 1, loader, r => { }));
        Assert.Throws<ArgumentNullException>(() => CensusLoadingUtils.Load("c", 1, null, r => { }));
        Assert.Throws<ArgumentNullException>(() => CensusLoadingUtils.Load("c", 1, loader, null));
    }

    [Fact]
    public void CensusCacheFindsItemsByEachKey()
    {
        TableLoader loader = new TableLoader();
        LoadCensus(loader,
            Item("a", "mobs/a.json", typeof(MobTemplate).FullName),
            Item("b", "mobs/b.json", typeof(BossTemplate).FullName),
            Item("c", "shared.json", "", "FILE"),
            Item("d", "shared.json", "Unknown.Class", "ASSET"));
        CensusCache cache = CensusCache.Instance;

        // GetByType matches exact types only, so it finds neither the boss under MobTemplate nor
        // anything under Template. Items c and d share a path, and GetByPath returns c.
        Assert.Equal(4, cache.Count);
        Assert.Equal(new[] { "a" }, cache.GetByType(typeof(MobTemplate)).Select(i => i.Id));
        Assert.Empty(cache.GetByType(typeof(Template)));
        Assert.Equal(new[] { "a", "b" }, cache.GetByCensusItemType(CensusItemTypes.Template).Select(i => i.Id));
        Assert.Equal("c", cache.GetByPath("shared.json").Id);
        Assert.Null(cache.GetByPath("none.json"));
        Assert.Null(cache.Get("z"));
        Assert.Throws<ArgumentNullException>(() => cache.Get(null));

        // Reloading an existing id replaces the item: the count stays at 4, the path changes, the
        // type moves to FILE, and the old path no longer resolves.
        LoadCensus(loader, Item("a", "mobs/a2.json", typeof(MobTemplate).FullName, "FILE"));
        Assert.Equal(4, cache.GetAll().Count());
        Assert.Equal("mobs/a2.json", cache.Get("a").Path);
        Assert.Equal(new[] { "b" }, cache.GetByCensusItemType(CensusItemTypes.Template).Select(i => i.Id));
        Assert.Null(cache.GetByPath("mobs/a.json"));

        cache.Clear();
        Assert.Equal(0, cache.Count);
        Assert.Empty(cache.GetByCensusItemType(CensusItemTypes.File));
    }

    [Fact]
    public void ItemLoaderLoadsItsTypeWithParallelismAndCountsFailures()
    {
        TableLoader loader = new TableLoader("data/");
        LoadCensus(loader,
            Item("a", "a.json", typeof(MobTemplate).FullName),
            Item("b", "b.json", typeof(BossTemplate).FullName),
            Item("c", "c.json", "Unknown.Class"),
            Item("d", "d.json", typeof(MobTemplate).FullName, aArchived: true),
            Item("e", "e.json", typeof(MobTemplate).FullName),
            Item("f", "f.json", typeof(MobTemplate).FullName, "FILE"),
            Item("g", "g.json", typeof(BossTemplate).FullName));
        // Only a–d have data, e is missing and so answers null, and g is malformed; with m_Hold
        // set, nothing answers until the queue is drained.
        foreach (string name in new[] { "a", "b", "c", "d" }) loader.m_Json["data/" + name + ".json"] = "{\"id\":\"" + name + "\",\"hp\":7}";
        loader.m_Json["data/g.json"] = "{ not json";
        loader.m_Hold = true;

        List<string> loaded = new List<string>();
        int completions = 0;
        // A parallelism of 2 puts only two requests out at first; answering them starts the rest,
        // so draining the queue loads every item.
        CensusItemLoader<BossTemplate> loaderOfBosses = new CensusItemLoader<BossTemplate>(2, CensusItemTypes.Template, false);
        CensusItemLoader<BossTemplate>.ILoadingState state = loaderOfBosses.Load(loader, s => completions++, (item, boss) => loaded.Add(item.Id + ":" + (boss != null)));
        Assert.Equal(2, loader.m_Held.Count);
        Assert.Equal(2, state.Loading);
        while (loader.m_Held.Count > 0) loader.m_Held.Dequeue()();

        // Skip(1) drops the census request, and archived d and FILE-typed f are never asked for.
        // Only b parses as a boss, so a (a plain mob), c (unknown class), e (no data) and g (bad
        // JSON) make four failures, with one completion.
        Assert.Equal(new[] { "data/a.json@1", "data/b.json@1", "data/c.json@1", "data/e.json@1", "data/g.json@1" }, loader.m_Asked.Skip(1).OrderBy(p => p));
        Assert.Equal(new[] { "a:False", "b:True", "c:False", "e:False", "g:False" }, loaded.OrderBy(l => l));
        Assert.Equal(1, completions);
        Assert.True(state.IsComplete);
        Assert.Equal(4, state.Failed);
        Assert.False(state.Success);

        loader.m_Hold = false;
        // A loader built with true as its third argument loads the archived item d handed to it,
        // yielding a mob with hp 7.
        CensusItemLoader<MobTemplate> archived = new CensusItemLoader<MobTemplate>(1, CensusItemTypes.Template, true);
        MobTemplate d = null;
        Assert.True(archived.Load(CensusCache.Instance.GetByCensusItemType("TEMPLATE").Where(i => i.Id == "d"), loader, s => { }, (i, m) => d = m).Success);
        Assert.Equal(7, d.Hp);

        bool completedAtOnce = false;
        // A type with no census items completes synchronously, inside Load.
        new CensusItemLoader<MobTemplate>(1, "NOTHING", false).Load(loader, s => completedAtOnce = s.IsComplete, (i, m) => { });
        Assert.True(completedAtOnce);
    }

    [Fact]
    public void TemplateLoaderFillsTheTemplateManager()
    {
        TableLoader loader = new TableLoader();
        LoadCensus(loader,
            Item("m", "m.json", typeof(MobTemplate).FullName, aArchived: true),
            Item("b", "b.json", typeof(BossTemplate).FullName));
        loader.m_Json["m.json"] = "{\"id\":\"m\",\"name\":\"Mob\",\"hp\":3}";
        loader.m_Json["b.json"] = "{\"id\":\"b\",\"name\":\"Boss\",\"hp\":30}";

        // Parsed templates keep their archived flag. Asking for the wrong subtype throws
        // InvalidCastException, an unknown id gives null, and an empty id throws.
        Assert.True(new TemplateLoader(1, true).Load(loader, s => { }, (i, t) => { }).Success);

        TemplateManager manager = Singleton<TemplateManager>.Instance;
        MobTemplate mob = manager.GetTemplate<MobTemplate>("m");
        Assert.Equal(("Mob", 3, true), (mob.Name, mob.Hp, mob.Archived));
        Assert.Equal("Boss", manager.GetTemplate("b").Name);
        Assert.Null(manager.GetTemplate("x"));
        Assert.Throws<InvalidCastException>(() => manager.GetTemplate<BossTemplate>("m"));
        Assert.Throws<ArgumentNullException>(() => manager.GetTemplate(""));
        Assert.Equal(new[] { "m" }, manager.TemplateCache.GetByType<MobTemplate>().Select(t => t.Id));
        Assert.Equal(2, manager.TemplateCache.Count);

        // A template parsed separately from identical data is not equal to the cached one, yet it
        // has the same hash code.
        MobTemplate sameData = (MobTemplate)Snowstorm.Serialization.Json.Json.FromJson(loader.m_Json["m.json"], typeof(MobTemplate));
        Assert.NotEqual<Template>(mob, sameData);
        Assert.False(mob.Equals(null));
        Assert.Equal(mob.GetHashCode(), sameData.GetHashCode());

        manager.TemplateCache.Clear();
        Assert.Equal(0, manager.TemplateCache.Count);
    }

    [Fact]
    public void AssembliesInitializeOnce()
    {
        // Only two initialized messages appear, so the second TemplateAssembly.Initialize call
        // logs nothing.
        TemplateAssembly.Initialize();
        TemplateAssembly.Initialize();
        VersioningAssembly.Initialize();
        Assert.Equal(new[] { "'Game' initialized at version 1.0.0.0.", "'Game' initialized at version 1.0.0.0." },
            m_LibraryLog.GetEvents().Select(e => e.RenderedMessage).Where(m => m.Contains("initialized")));
    }

    [Fact]
    public void JsonLoaderPrefixesItsBasePathAndTellsLocalPaths()
    {
        TableLoader loader = new TableLoader(null);
        loader.Load("a.json", 2, j => { });
        loader.SetBasepath("https://host/");
        loader.Load("b.json", 2, j => { });
        Assert.Equal(new[] { "a.json@2", "https://host/b.json@2" }, loader.m_Asked);
        Assert.Throws<ArgumentNullException>(() => loader.Load("", 1, j => { }));

        Assert.False(loader.IsLocal("HTTP://host/a.json"));
        Assert.False(loader.IsLocal("https://host/a.json"));
        Assert.True(loader.IsLocal("/data/a.json"));
        Assert.True(loader.IsLocal("file://data/a.json"));
    }
}
