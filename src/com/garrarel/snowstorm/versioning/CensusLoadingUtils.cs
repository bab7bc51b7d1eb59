/*
 * Fetches a census document through a JSONLoader, parses it into a Census and upserts its elements
 * into the shared CensusCache singleton. The caller's callback then gets true, or false if parsing
 * or upserting threw.
 */
using System;

using allalor.common.log;
using allalor.common.patterns;

using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using Snowstorm.Serialization.Json;

namespace com.garrarel.snowstorm.versioning {
	public static class CensusLoadingUtils {

		public static void Load(string censusFilePath, int version, JSONLoader loader, Action<bool> completionCallback){
			if(string.IsNullOrEmpty(censusFilePath)) throw new ArgumentNullException("censusFilePath");
			if(loader == null) throw new ArgumentNullException("loader");
			if(completionCallback == null) throw new ArgumentNullException("completionCallback");

			loader.Load(censusFilePath, version, json => {
				bool success;
				try {
					Census census = Json.FromJson<Census>(json);
					Singleton<CensusCache>.Instance.Upsert(census.Elements);

					success = true;
				} catch(Exception e) {
					Log.Fatal("Failed to parse loaded census JSON ('{0}').", json);
					Log.Fatal("Raised exception = {0}.", e);

					success = false;
				}

				// Runs exactly once per loaded response, after either branch; an exception thrown
				// by the callback itself is outside the try and is not logged here.
				completionCallback(success);
			});
		}
	}
}
