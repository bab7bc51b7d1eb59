using allalor.common.caching;
using FullSerializer;
using System;
using com.garrarel.snowstorm.template.attribute;

namespace com.garrarel.snowstorm.template
{
	/// <summary>
	/// The attribute is inherited, so every concrete template subclass carries it.
	/// </summary>
	[TemplateComponentAttribute]
	public abstract class Template
	{
		/// <summary>
		/// Gets the template's id.
		/// </summary>
		[fsProperty("id")] public string Id { get; internal set; }
		/// <summary>
		/// Gets the template's name.
		/// </summary>
		[fsProperty("name")] public string Name { get; internal set; }
		/// <summary>
		/// Gets whether this template is archived or not.
		/// </summary>
		public bool Archived { get; internal set; }

		public override bool Equals(System.Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			Template pOther = obj as Template;
			if (pOther == null)
			{
				return false;
			}

			// Archived takes part in equality, so the same template loaded once archived and once
			// not compares unequal.
			return this.Id == pOther.Id
				&& this.Name == pOther.Name
				&& this.Archived == pOther.Archived;
		}

		/// <summary>
		/// Hashes only Id, which keeps equal templates on equal hashes; throws if Id is null.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}
	}
}
