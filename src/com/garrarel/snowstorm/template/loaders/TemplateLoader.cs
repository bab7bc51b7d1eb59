/*
 * Loads census items of type TEMPLATE through the base loader, copies each item's archived flag
 * onto its template and upserts it into the singleton TemplateManager's cache before handing it
 * on.
 */
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using System;
using allalor.common.patterns;

namespace com.garrarel.snowstorm.template.loaders
{
	public class TemplateLoader : CensusItemLoader<Template>
	{
		public const string	CensusItemTemplateType				= "TEMPLATE";

		public TemplateLoader(ushort parallelism, bool loadArchivedItems) : base(parallelism, CensusItemTemplateType, loadArchivedItems) { }

		protected override void LoadImpl(JSONLoader jsonLoader, CensusItem item, Action<Template> itemLoadComplete)
		{
			base.LoadImpl(jsonLoader, item, delegate(Template template)
				{
					// A null template skips caching but still reaches the caller's callback.
					if (template != null)
					{
						template.Archived = item.Archived;
						Singleton<TemplateManager>.Instance.TemplateCache.Upsert(template);
					}
					if (itemLoadComplete != null) itemLoadComplete(template);
				});
		}
	}
}
