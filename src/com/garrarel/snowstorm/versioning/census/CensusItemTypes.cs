/*
 * String values for a census item's "type" field, used as cache lookup keys.
 */
namespace com.garrarel.snowstorm.versioning.census {
	public static class CensusItemTypes {
		
		public const string Template = "TEMPLATE";
		public const string AssetBundle = "ASSET";
		public const string File = "FILE";
		
	}
}
