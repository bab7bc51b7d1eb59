/*
 * Deserialized root of a census document, holding its "elements" array.
 */
using System.Collections.Generic;

using FullSerializer;

namespace com.garrarel.snowstorm.versioning.census {
	public class Census {

		[fsProperty("elements")]
		public List<CensusItem> Elements;
		
	}
}
