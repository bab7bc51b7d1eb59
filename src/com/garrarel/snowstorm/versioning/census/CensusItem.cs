/*
 * One census entry read from JSON: where to fetch an asset, at which version, which registered
 * type to build and whether it is archived. Setters are internal, so outside this assembly items
 * are read-only.
 */
using System;

using FullSerializer;
using allalor.common.log;

namespace com.garrarel.snowstorm.versioning.census {
	public class CensusItem {

		[fsProperty("id")]
		public string Id { get; internal set; }

		[fsProperty("path")]
		public string Path { get; internal set; }

		[fsProperty("version")]
		public int Version { get; internal set; }

		[fsProperty("canonicalName")]
		public string CName { get; internal set; }

		[fsProperty("type")]
		public string CensusItemType { get; internal set;}

		[fsProperty("archived")]
		public bool Archived { get; internal set;}

		public override bool Equals(object obj) {
			if(obj == null) {
				return false;
			}
			
			CensusItem item = obj as CensusItem;
			if(item == null) {
				return false;
			}

			return Id == item.Id
				&& Path == item.Path
				&& Version == item.Version
				&& CName == item.CName
				&& CensusItemType == item.CensusItemType
				&& Archived == item.Archived;
		}

		/// <summary>
		/// Only Id feeds the hash, which agrees with Equals because equal items share an Id; Id
		/// must be non-null here.
		/// </summary>
		public override int GetHashCode() {
			return Id.GetHashCode();
		}

		public override string ToString() {
			return string.Format("[CensusItem Id={0}, Path={1}, Version={2}, CName={3}, CensusItemType={4}, Archived={5}]", Id, Path, Version, CName, CensusItemType, Archived);
		}
	}
}
