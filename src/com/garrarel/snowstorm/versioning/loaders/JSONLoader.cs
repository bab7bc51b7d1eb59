using System;
using System.Text.RegularExpressions;

namespace com.garrarel.snowstorm.versioning.loaders {
    /// <summary>
    /// Loads JSON given a path
    /// Can load local or remote JSON, given a valid path
    /// Can use base path if all JSON to be loaded resides under a common root folder (which can greatly reduce your census size)
    /// </summary>
    public abstract class JSONLoader {
		
        /// <summary>
        /// The base path from which all other paths will be relative to when loading JSON.
        /// Assign this to your census.
        /// </summary>
        public string BasePath { get; protected set; }

		/// <summary>
		/// Loads all JSON under the specified path
        /// </summary>
        /// <param name="path">
        /// Living under the census' base path hierarchy.
        /// </param>
        /// <param name="version">Target version</param>
		/// <param name="completionCallback">Returns the loaded JSON when done, or null if there was an error</param>
		public void Load(string path, int version, Action<string> completionCallback){
			// Path must be non-empty even when a base path is set.
			if(string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");

			// Plain string concatenation with no separator added: base "data/" with path "a.json"
			// gives "data/a.json", so the base must end with its own separator.
			LoadImpl(BasePath + path, version, completionCallback);
		}

        public void SetBasepath(string basePath) {
            // Null is stored as empty so concatenation in Load never adds "null" text.
            BasePath = basePath ?? string.Empty;
        }

        /// <summary>
        /// Loads all JSON under the specified path
		/// </summary>
		/// <param name="path">
        /// The path from which to load JSON, either local or remote, living under the census' base path hierarchy.
		/// </param>
        /// <param name="version">Target version</param>
		/// <param name="completionCallback">Returns the loaded JSON when done, or null if there was an error</param>
        protected abstract void LoadImpl(string path, int version, Action<string> completionCallback);
		
        /// <summary>
        /// Construct loader without setting a base path (for absolute-pathed templates)
        /// </summary>
        protected JSONLoader() : this(string.Empty) {}

        /// <summary>
        /// Construct loader setting a base path for all other paths
        /// </summary>
        /// <param name="basePath">Gets prepended to any path passed to access JSON</param>
        protected JSONLoader(string basePath) {
            // A null basePath becomes empty, the same as the parameterless constructor.
            SetBasepath(basePath);
        }
		
		/// <summary>
		/// Determines if a given path resides on the local file system
		/// </summary>
		/// <param name="path">The path to test</param>
		/// <returns>True if the path refers to a file on the local file system, False if it refers to a file served by a web server</returns>
		protected virtual bool IsLocalPath(string path){
			if(string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			
			// Any path starting with http or https, in any case, counts as remote; every other
			// path, including other URI schemes, counts as local.
			return !Regex.IsMatch(path, @"^https?", RegexOptions.IgnoreCase);
		}
    }
}
