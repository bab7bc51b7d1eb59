/*
 * Small tests that run without the engine host. They cover the rating interface on this host,
 * where it returns empty values, an enum mapper rebuilt after deserialization, and a swap helper.
 */
using System.Collections.Generic;
using BelmeZa;
using UniRateWP;
using UnityEngine;
using Xunit;

public class FoundationTests
{
    [Fact]
    public void UniRateInterfaceOnThisHostOnlyLogs()
    {
        Interface.ShowPrompt("title", "msg", "rate", "cancel", "later");
        Interface.OpenWPMarket();
        Assert.Equal(UniRatePromptResult.None, Interface.PollResult());
        Assert.Equal("", Interface.GetAppName());
        Assert.Equal("", Interface.GetAppVersion());
    }

    public enum Fruit { Apple, Pear, Plum }

    /// <summary>
    /// Exposes the mapper's serialized key and value lists so that a test can stand in for stored
    /// asset data.
    /// </summary>
    public class FruitMapper : EnumMapper<Fruit, string>
    {
        public void Store(Fruit[] aKeys, string[] aValues)
        {
            m_SerializedT = new List<Fruit>(aKeys);
            m_SerializedU = new List<string>(aValues);
        }
    }

    [Fact]
    public void EnumMapperFollowsTheEnumAfterDeserialization()
    {
        FruitMapper mapper = ScriptableObject.CreateInstance<FruitMapper>();
        // Pear was added to the enum after the asset was stored; 7 is a value no longer in the enum.
        mapper.Store(new[] { Fruit.Apple, (Fruit)7, Fruit.Plum }, new[] { "red", "gone", "purple" });
        // Called by hand, as the engine would call it after loading. The asserts expect stale keys
        // to be dropped and new enum members to be present without a value.
        mapper.OnAfterDeserialize();

        Assert.Equal("red", mapper[Fruit.Apple]);
        Assert.Null(mapper[Fruit.Pear]);
        Assert.Equal("purple", mapper[Fruit.Plum]);
        Assert.Throws<KeyNotFoundException>(() => mapper[(Fruit)7]);
    }

    [Fact]
    public void IglooHelperSwapsAndKeepsOneVariablePassedTwice()
    {
        int a = 1, b = 2;
        IglooHelper.Swap(ref a, ref b);
        Assert.Equal((2, 1), (a, b));
        // Passing the same variable twice must leave its value unchanged, for both int and ushort.
        IglooHelper.Swap(ref a, ref a);
        Assert.Equal(2, a);

        ushort c = 3, d = 4;
        IglooHelper.Swap(ref c, ref d);
        Assert.Equal((4, 3), (c, d));
        IglooHelper.Swap(ref d, ref d);
        Assert.Equal(3, d);
    }
}
