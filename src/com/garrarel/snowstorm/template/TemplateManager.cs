using com.garrarel.snowstorm.versioning.census;
using allalor.common.caching;
using allalor.common.log;
using allalor.common.patterns;
using System.Linq;

namespace com.garrarel.snowstorm.template
{
	public sealed class TemplateManager : Singleton<TemplateManager>
	{
		private TemplateCache mTemplateCache;

		/// <summary>
		/// The constructor is private, so Singleton&lt;TemplateManager&gt;.Instance is the only way
		/// to get the manager, and the cache exists as soon as that instance does.
		/// </summary>
		private TemplateManager()
		{
			this.InstanciateCaches();
		}

		/// <summary>
		/// The cache responsible for holding templates.
		/// </summary>
		public TemplateCache TemplateCache
		{
			get
			{
				return mTemplateCache;
			}
			// The setter is private, so outside code cannot swap the cache that loaders upsert
			// into.
			private set
			{
				mTemplateCache = value;
			}
		}

		private void InstanciateCaches()
		{
			this.TemplateCache = new TemplateCache();
		}

		/// <summary>
		/// Gets the Template that has the specified ID, or <b>null</b> if no such template exists in cache.
		/// </summary>
		/// <param name="id">The id of the template to get from cache.</param>
		public Template GetTemplate(string id)
		{
			// Inherits TemplateCache.Get's behaviour and throws for a null or empty id instead of
			// returning null.
			return this.TemplateCache.Get(id);
		}

		/// <summary>
		/// Gets the Template that has the specified ID, or <b>null</b> if no such template exists in cache.
		/// </summary>
		/// <param name="id">The id of the template to get from cache.</param>
		public T GetTemplate<T>(string id) where T : Template
		{
			return this.TemplateCache.Get<T>(id);
		}
	}
}
