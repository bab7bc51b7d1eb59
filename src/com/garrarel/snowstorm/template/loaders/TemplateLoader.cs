using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using System;
using __FRSCLVL = com.garrarel.snowstorm.template;
using __RFM = allalor.common.patterns;

namespace com.garrarel.snowstorm.template.loaders
{
	public class TemplateLoader : CensusItemLoader<__FRSCLVL::Template>
	{
		public const string	CensusItemTemplateType				= "TEMPLATE";

		public TemplateLoader(ushort parallelism, bool loadArchivedItems) : base(parallelism, CensusItemTemplateType, loadArchivedItems) { }

		protected override void LoadImpl(com.garrarel.snowstorm.versioning.loaders.JSONLoader jsonLoader, CensusItem item, Action<__FRSCLVL::Template> itemLoadComplete)
		{
			base.LoadImpl(jsonLoader, item, delegate(__FRSCLVL::Template template)
				{
					if (template != null)
					{
						// The archived flag comes from the census item rather than the JSON, so it
						// is set after deserialization and before the template reaches the cache.
						template.Archived = item.Archived;
						__RFM::Singleton<__FRSCLVL::TemplateManager>.Instance.TemplateCache.Upsert(template);
					}
					// Runs even when the template is null, so callers learn that loading finished
					// either way.
					if (itemLoadComplete != null) itemLoadComplete(template);
				});
		}
	}
}
