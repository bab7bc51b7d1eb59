/*
 * Keeps census items in one process-wide cache keyed by Id, with secondary indexes by canonical
 * name, path and item type. CensusLoadingUtils fills it through Upsert, and CensusItemLoader reads
 * it by item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using allalor.common.patterns;
using allalor.common.caching;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.versioning.census {

	public class CensusCache : Singleton<CensusCache> {
		public readonly Cache<CensusItem, string> Cache = new Cache<CensusItem, string>(i => i.Id);

		protected readonly Cache<CensusItem, string>.SecondaryKey<string> CNameSecondaryKey;
		protected readonly Cache<CensusItem, string>.SecondaryKey<string> CensusItemTypeSecondaryKey;
		protected readonly Cache<CensusItem, string>.SecondaryKey<string> PathSecondaryKey;

		protected CensusCache() {
			// The predicate keeps items with a null or empty CName out of this index, so they
			// can't be found through GetByType.
			CNameSecondaryKey = Cache.AddSecondaryKey(i => i.CName, i => !string.IsNullOrEmpty(i.CName));
			PathSecondaryKey = Cache.AddSecondaryKey(i => i.Path);
			CensusItemTypeSecondaryKey = Cache.AddSecondaryKey(i => i.CensusItemType);

			new Census();
			new CensusItem();
		}

		public int Count {
			get { return Cache.Count; }
		}
		
		public IEnumerable<CensusItem> GetAll() {
			return Cache.Values;
		}

		public CensusItem Get(string id) {
			if(string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");

			return Cache[id];
		}

		public List<CensusItem> GetByType(Type type){
			if(type == null) throw new ArgumentNullException("type");

			// The type is mapped to its registered class name, and items whose CName equals that
			// name are returned.
			string canonicalName = TypeRegistry.GetRegisteredClassName(type);

			return CNameSecondaryKey[canonicalName];
		}

		public List<CensusItem> GetByCensusItemType(string censusItemType) {
			if(string.IsNullOrEmpty(censusItemType)) throw new ArgumentNullException("censusItemType");

			return CensusItemTypeSecondaryKey[censusItemType];
		}

		public CensusItem GetByPath(string path){
			if(string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");

			// The path index yields a list, so when several items share a path the first is
			// returned, and null when none does.
			return PathSecondaryKey[path].FirstOrDefault();
		}

		internal void Upsert(IEnumerable<CensusItem> items){
			Cache.Upsert(items);
		}

		public void Clear(){
			Cache.Clear();
		}
	}
}
