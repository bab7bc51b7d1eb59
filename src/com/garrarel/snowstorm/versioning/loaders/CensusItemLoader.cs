/*
 * Loads the census items of one type into TLoadedItem objects, running up to Parallelism loads at
 * once. Load builds a LoadingState around a queue of items and starts Parallelism chains of
 * LoadNext. Each chain takes an item, fetches its JSON, deserializes it into the type registered
 * under the item's CName, reports through LoadComplete and starts another item when told to. All
 * chains share the LoadingState, whose lock guards the queue and the item sets. The completion
 * callback fires once the queue is empty and no load is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using allalor.common.log;
using allalor.common.patterns;
using allalor.common.typeregistry;

using com.garrarel.snowstorm.versioning.census;
using Snowstorm.Serialization.Json;

namespace com.garrarel.snowstorm.versioning.loaders {
	public class CensusItemLoader <TLoadedItem> where TLoadedItem : class {

		#region ILoadingState interface

		public interface ILoadingState {
			int Loading { get; }
			int Remaining { get; }
			int Failed { get; }
			bool IsCancelled { get; }
			bool IsComplete { get; }
			bool Success { get; }
		}

		#endregion

		#region LoadingState type

		/// <summary>
		/// Tracks each item as it moves from the remaining queue into the loading set and then into
		/// the loaded or failed set.
		/// </summary>
		private class LoadingState : ILoadingState {

			private readonly object _padlock = new object();
			private bool _isCancelled = false;
			
			private readonly HashSet<CensusItem> _failedItems;
			private readonly Action<ILoadingState> _completionCallback;
			private readonly Action<CensusItem, TLoadedItem> _itemLoadCallback;
			private readonly HashSet<CensusItem> _loadedItems;
			private readonly HashSet<CensusItem> _loadingItems;
			private readonly Queue<CensusItem> _remainingItems;

			public LoadingState(IEnumerable<CensusItem> toLoad, Action<ILoadingState> completionCallback, Action<CensusItem, TLoadedItem> itemLoadCallback){
				if(completionCallback == null) throw new ArgumentNullException("completionCallback");
				if(itemLoadCallback == null) throw new ArgumentNullException("itemLoadCallback");

				_remainingItems = new Queue<CensusItem>(toLoad);
				_loadingItems = new HashSet<CensusItem>();
				_loadedItems = new HashSet<CensusItem>();
				_failedItems = new HashSet<CensusItem>();

				_completionCallback = completionCallback;
				_itemLoadCallback = itemLoadCallback;
			}

			public int Loading {
				get { return _loadingItems.Count; }
			}

			public int Remaining {
				get { return _remainingItems.Count; }
			}

			public int Failed {
				get { return _failedItems.Count; }
			}

			/// <summary>
			/// True once nothing is queued and nothing is in flight; Success further needs no
			/// failures.
			/// </summary>
			public bool IsComplete {
				get {
					lock(_padlock) {
						return IsCancelled || Remaining == 0 && Loading == 0;
					}
				}
			}

			public bool Success {
				get { return IsComplete && Failed == 0; }
			}

			public bool IsCancelled {
				get {
					return _isCancelled;
				}
			}

			/// <summary>
			/// Moves the next item from the queue into the loading set under the lock; null tells
			/// the calling chain to stop.
			/// </summary>
			public CensusItem GetWorkItem(){
				lock(_padlock) {

					if(_remainingItems.Count <= 0)
						return null;

					CensusItem next = _remainingItems.Dequeue();

					_loadingItems.Add(next);

					return next;
				}
			}

			/// <summary>
			/// Records an item's outcome and returns whether the caller should start another item.
			/// With two chains and items A, B, C, both A and B start. A's completion sees C queued
			/// and returns true, so C starts. B's completion sees an empty queue with C loading and
			/// returns false. C's completion finds both empty, fires the completion callback and
			/// returns false.
			/// </summary>
			public bool LoadComplete(bool success, CensusItem loadedCensusItem, TLoadedItem loadedItem){
				lock(_padlock) {
					if(success) {
						// A successful outcome must carry an object, so success and a non-null
						// result always go together.
						if(loadedItem == null)
							throw new ArgumentNullException("loadedItem", "Cannot be null if success is true.");

						_loadedItems.Add(loadedCensusItem);
					} else {
						_failedItems.Add(loadedCensusItem);
					}

					// The item callback runs inside the lock, before the item leaves the loading
					// set, so it must not block on this state.
					if(!_isCancelled)
						_itemLoadCallback(loadedCensusItem, loadedItem);

					// The item must have been handed out by GetWorkItem; if not, this throws after
					// the item callback has already run.
					if(!_loadingItems.Remove(loadedCensusItem))
						throw new ArgumentException("Loaded item was not considered as loading.");

					if(_remainingItems.Count == 0){
						if(_loadingItems.Count == 0) {
							// Only the chain finishing the last in-flight item gets here, so the
							// completion callback fires once, while the lock is held.
							_completionCallback(this);
						}
						return false;
					} else {
						return !_isCancelled;
					}
				}
			}
		}

		#endregion

		protected readonly string CensusItemType;
		protected readonly bool LoadArchivedItems;
		/// <summary>
		/// With zero, a non-empty list starts no loads, so neither callback is ever called.
		/// </summary>
		protected readonly ushort Parallelism;

		public CensusItemLoader(ushort parallelism, string censusItemType, bool loadArchivedItems) {
			if(string.IsNullOrEmpty(censusItemType)) throw new ArgumentNullException("censusItemType");

			Parallelism = parallelism;
			CensusItemType = censusItemType;
			LoadArchivedItems = loadArchivedItems;
		}

		/// <summary>
		/// Loads every cached census item whose type equals this loader's CensusItemType.
		/// </summary>
		public ILoadingState Load(JSONLoader jsonLoader, Action<ILoadingState> completionCallback, Action<CensusItem, TLoadedItem> itemLoadComplete){
			IEnumerable<CensusItem> toLoad = Singleton<CensusCache>.Instance.GetByCensusItemType(CensusItemType);

			return Load(toLoad, jsonLoader, completionCallback, itemLoadComplete);
		}

		public ILoadingState Load(IEnumerable<CensusItem> itemsToLoad, JSONLoader jsonLoader, Action<ILoadingState> completionCallback, Action<CensusItem, TLoadedItem> itemLoadComplete){
			if(jsonLoader == null) throw new ArgumentNullException("jsonLoader");
			if(completionCallback == null) throw new ArgumentNullException("completionCallback");
			if(itemLoadComplete == null) throw new ArgumentNullException("itemLoadComplete");

			// The filter is deferred and is only applied when the queue below enumerates it.
			if(!LoadArchivedItems)
				itemsToLoad = itemsToLoad.Where(ci => !ci.Archived);

			Queue<CensusItem> toLoad = new Queue<CensusItem>(itemsToLoad);

			LoadingState state = new LoadingState(toLoad, completionCallback, itemLoadComplete);

			//trigger the specified number of loaders if there is any
			//else call the completion callback (nothing to load)
			if(toLoad.Count == 0) {
				// With nothing to load, completion is reported synchronously, before Load returns.
				completionCallback(state);
			} else {
				// If Parallelism exceeds the item count, the extra calls find the queue empty and
				// return at once.
				for(int i = 0; i < Parallelism; ++i) {
					LoadNext(jsonLoader, state);
				}
			}

			// The returned state lets the caller poll progress while loads are running.
			return state;
		}

		//attempts to load the next census item, if there is one left to load
		private void LoadNext(JSONLoader jsonLoader, LoadingState state){
			CensusItem toLoad = state.GetWorkItem();

			if(toLoad == null) //no more to load
				return;

			LoadImpl(jsonLoader, toLoad, loadedItem => {

				// A null result, whether from an empty response, an unknown type, unreadable JSON or a
				// failed cast, is counted as a failure.
				bool success = loadedItem != null;

				bool loadNext = state.LoadComplete(success, toLoad, loadedItem);

				// Each further item is started from inside the previous item's callback, so a
				// chain continues until LoadComplete says stop.
				if(loadNext) //still have items to load (and panic hasn't been activated)
					LoadNext(jsonLoader, state);
			});
		}

		/// <summary>
		/// Overrides must call itemLoadComplete exactly once per item, passing null on failure; an
		/// item never reported stays in the loading set and completion never fires.
		/// </summary>
		protected virtual void LoadImpl(JSONLoader jsonLoader, CensusItem item, Action<TLoadedItem> itemLoadComplete){
			if(jsonLoader == null) throw new ArgumentNullException("jsonLoader");
			if(item == null) throw new ArgumentNullException("item");
			if(itemLoadComplete == null) throw new ArgumentNullException("itemLoadComplete");

			jsonLoader.Load(item.Path, item.Version, json => {

				// The JSON loader reports errors as null, so an empty or null response counts as a
				// failed load.
				if(string.IsNullOrEmpty(json)){
					itemLoadComplete(default(TLoadedItem));
					return;
				}

				Type loadType = TypeRegistry.GetTypeFromClassName(item.CName);
				
				// An unknown class name is treated as not found when the registry returns either
				// null or object.
				if(loadType == null || loadType == typeof(object)) {
					Log.Error("Type '{0}' not found, census item '{1}' could not be loaded.", item.CName, item);
					
					itemLoadComplete(default(TLoadedItem));
					return;
				}

				// Only the deserialization is guarded: a failed one counts as a failed load, while an
				// exception from the completion callback is not taken for one.
				TLoadedItem loadedItem = default(TLoadedItem);
				try {
					// The cast fails when the type registered under CName isn't a TLoadedItem,
					// leaving loadedItem null.
					loadedItem = (TLoadedItem)Json.FromJson(json, loadType);
				} catch(InvalidCastException) {
					Log.Error("Failed to cast loaded template for census item '{0}' from '{1}' to '{2}'.", item, loadType, typeof(TLoadedItem));
				} catch(Exception e) {
					Log.Error("Failed to deserialize census item '{0}' as '{1}': {2}", item, loadType, e.Message);
				}

				itemLoadComplete(loadedItem);
			});
		}
	}
}
