using com.garrarel.snowstorm.versioning.census;
using allalor.common.caching;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.garrarel.snowstorm.template
{
	public class TemplateCache
	{
		public readonly Cache<Template, string>					Cache;
		protected readonly Cache<Template, string>.SecondaryKey<Type>	TemplatesByTypeSecondaryKey;

		public TemplateCache()
		{
			// Id is the primary key; upserting a template with an existing Id replaces the stored
			// entry.
			this.Cache = new Cache<Template, string>(_ => _.Id);
			// Keyed by the runtime type, so GetByType<T> matches only that exact type and not
			// subclasses of T.
			this.TemplatesByTypeSecondaryKey = this.Cache.AddSecondaryKey<Type>(_ => _.GetType());
			var pl = new List<Template>().Intersect(new List<Template>());
			var i = new List<CensusItem>().Intersect(new List<CensusItem>());
		}

		/// <summary>
		/// Gets the number of templates in this cache.
		/// </summary>
		public int Count
		{
			get
			{
				return this.Cache.Count;
			}
		}

		/// <summary>
		/// Gets the template associated with the specified id, or <b>null</b> if no such item exists.
		/// </summary>
		/// <param name="id">The template's id.</param>
		public Template Get(string id)
		{
			// An empty id is rejected just like null, and both raise ArgumentNullException.
			if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			return this.Cache[id];
		}

		/// <summary>
		/// Gets the template associated with the specified id, or <b>null</b> if no such template exists.
		/// </summary>
		/// <param name="id">The template's id.</param>
		public T Get<T>(string id) where T : Template
		{
			// The cast throws InvalidCastException when the stored template is not a T; a missing
			// id still gives null.
			return (T)this.Get(id);
		}

		/// <summary>
		/// Gets a list of templates specific to the specified template type.
		/// </summary>
		public List<T> GetByType<T>() where T : Template
		{
			// The results are copied into a new list, so callers can modify it without touching
			// the cache.
			return this.TemplatesByTypeSecondaryKey[typeof(T)].Cast<T>().ToList();
		}

		/// <summary>
		/// Adds a new item to the template cache or updates an existing item.
		/// </summary>
		/// <param name="template">The template to add or update to the cache.</param>
		internal void Upsert(Template template)
		{
			if (template == null) throw new ArgumentNullException("template");
			this.Cache.Upsert(new Template[] { template });
		}

		/// <summary>
		/// Adds a new items in the specified items collection to the template cache or updates existing items.
		/// </summary>
		/// <param name="templates">The list of items to add to the cache.</param>
		internal void Upsert(IEnumerable<Template> templates)
		{
			if (templates == null) throw new ArgumentNullException("templates");
			this.Cache.Upsert(templates);
		}

		/// <summary>
		/// Clears this cache of all templates.
		/// </summary>
		public void Clear()
		{
			this.Cache.Clear();
		}
	}
}
