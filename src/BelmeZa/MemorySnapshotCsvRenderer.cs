/*
 * Renders a MemorySnapshot for log4net as semicolon-separated text. It writes a header with the
 * flag names, then Mono heap sizes when the Mono flag is set, then a per-type table and a
 * per-instance table. Both tables include a memory column only when the Objects flag is set.
 */
using System;
using System.IO;
using log4net.ObjectRenderer;

namespace BelmeZa
{
	public sealed class MemorySnapshotCsvRenderer : ObjectRendererSkeleton
	{
		readonly char SEPARATOR = ';';

		protected override bool ValidateRenderedType(object aObj)
		{
			return aObj is MemorySnapshot;
		}

		protected override void DoRenderObject(RendererMap aRendererMap, object aObj, TextWriter aWriter)
		{
			var memorySnapshot = (MemorySnapshot)aObj;

			aWriter.WriteLine("MEMORY SNAPSHOT ({0:G})", memorySnapshot.Flags);

			if(memorySnapshot.Flags.HasAllFlags(SnapshotFlags.Mono))
			{
				aWriter.WriteLine("Mono Used Size{0}{1}", SEPARATOR, memorySnapshot.MonoUsedSize);
				aWriter.WriteLine("Mono Heap Size{0}{1}", SEPARATOR, memorySnapshot.MonoHeapSize);
				aWriter.WriteLine();
			}

			if(memorySnapshot.Flags.HasAllFlags(SnapshotFlags.Objects))
			{
				aWriter.WriteLine("TYPE{0}COUNT{0}MEMORY", SEPARATOR);

				foreach(var cd in memorySnapshot.ClassDetails)
					aWriter.WriteLine("{1}{0}{2}{0}{3}", SEPARATOR, cd.Type, cd.Count, cd.Memory);

				aWriter.WriteLine();
				aWriter.WriteLine("SUPERCLASS{0}TYPE{0}NAME{0}INSTANCE ID{0}MEMORY", SEPARATOR);

				// Each instance row repeats its class's Type in the first column. Instance ids are
				// written as eight-digit hex, so 255 appears as 0x000000FF.
				foreach(var cd in memorySnapshot.ClassDetails)
					foreach(var od in cd.Instances)
						aWriter.WriteLine("{1}{0}{2}{0}{3}{0}0x{4:X8}{0}{5}", SEPARATOR, cd.Type, od.Type, od.Name, od.InstanceId, od.Memory);
			}
			else
			{
				aWriter.WriteLine("TYPE{0}COUNT", SEPARATOR);

				foreach(var cd in memorySnapshot.ClassDetails)
					aWriter.WriteLine("{1}{0}{2}", SEPARATOR, cd.Type, cd.Count);

				aWriter.WriteLine();
				aWriter.WriteLine("SUPERCLASS{0}TYPE{0}NAME{0}INSTANCE ID", SEPARATOR);

				foreach(var cd in memorySnapshot.ClassDetails)
					foreach(var od in cd.Instances)
						aWriter.WriteLine("{1}{0}{2}{0}{3}{0}0x{4:X8}", SEPARATOR, cd.Type, od.Type, od.Name, od.InstanceId);
			}
		}
	}
}
