/*
 * Declares two marker attributes with no data: one for classes, built on RemoteClassAttribute, and
 * one for fields.
 */
using System;
using allalor.common.typeregistry;

namespace com.garrarel.snowstorm.template.attribute
{
	/// <summary>
	/// Inherited = true, so subclasses of the marked Template base also report this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class TemplateComponentAttribute : RemoteClassAttribute
	{
		public TemplateComponentAttribute() : base() { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class TemplateComponentPartAttribute : Attribute
	{
		public TemplateComponentPartAttribute() : base() { }
	}
}
