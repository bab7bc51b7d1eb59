using System;
using System.Collections.Generic;

namespace BelmeZa
{
    public enum TriStateBool
    {
        Undefined,
        False,
        True
    }

    /// <summary>
    /// What a memory or RData snapshot holds.
    /// </summary>
    [Flags]
    public enum SnapshotFlags
    {
        None = 0,
        Mono = 1,
        Objects = 2,
        RDataMemorySnapshot = 4,
        RDataDetailsSnapshot = 8,
        RDataDetailsMemorySnapshot = 16
    }

    public static class SnapshotFlagsExtension
    {
        public static bool HasAllFlags(this SnapshotFlags aFlags, SnapshotFlags aWanted)
        {
            return (aFlags & aWanted) == aWanted;
        }
    }

    public class MemorySnapshot
    {
        public SnapshotFlags Flags;
        public long MonoUsedSize;
        public long MonoHeapSize;
        public List<MemoryClassDetails> ClassDetails = new List<MemoryClassDetails>();
    }

    /// <summary>
    /// One type of a memory snapshot: how many objects, their memory, and each object.
    /// </summary>
    public class MemoryClassDetails
    {
        public string Type;
        public int Count;
        public long Memory;
        public List<MemoryObjectDetails> Instances = new List<MemoryObjectDetails>();
    }

    public class MemoryObjectDetails
    {
        public string Type;
        public string Name;
        public int InstanceId;
        public long Memory;
    }

    public class RDataSnapshot
    {
        public SnapshotFlags Flags;
        public int RefCountTotal;
        public long? TotalRDataMemory;
        public List<RDataDetails> RDataDetails = new List<RDataDetails>();
    }

    /// <summary>
    /// One RData of a snapshot: its resource, how often it is referenced, its memory when known, and
    /// whether it is loaded.
    /// </summary>
    public class RDataDetails
    {
        public string Type;
        public string Name;
        public string Path;
        public int Count;
        public long? Memory;
        public bool Loaded;
    }
}
