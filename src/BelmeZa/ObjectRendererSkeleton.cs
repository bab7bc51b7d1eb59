/*
 * Gives log4net renderers a shared entry point. It rejects a null map or writer and writes
 * log4net's null text for a null object. Objects that fail ValidateRenderedType go to the default
 * renderer after a notice line. Otherwise DoRenderObject runs, and any exception is reported
 * through LogLog instead of escaping.
 */
using System;
using System.IO;
using log4net.ObjectRenderer;
using log4net.Util;

namespace BelmeZa
{
	public abstract class ObjectRendererSkeleton : IObjectRenderer
	{
		static readonly Type mDeclaringType = typeof(ObjectRendererSkeleton);

		void IObjectRenderer.RenderObject(RendererMap aRendererMap, object aObj, TextWriter aWriter)
		{
			if(aRendererMap == null)
				throw new ArgumentNullException("aRendererMap");

			if(aWriter == null)
				throw new ArgumentNullException("aWriter");

			if(aObj == null)
			{
				aWriter.Write(SystemInfo.NullText);
				return;
			}

			if(!ValidateRenderedType(aObj))
			{
				aWriter.WriteLine("{0} can't render an object of type {1}. Using default renderer instead:", GetType(), aObj.GetType());
				aRendererMap.DefaultRenderer.RenderObject(aRendererMap, aObj, aWriter);
				return;
			}

			try
			{
				DoRenderObject(aRendererMap, aObj, aWriter);
			}
			catch(Exception ex)
			{
				// Text written before the exception stays in the writer, so a failed render can
				// leave partial output in the log.
				LogLog.Error(mDeclaringType,	"ObjectRendererSkeleton: Rendering error on object ["	+ aObj + "].", ex);
			}
		}

		protected abstract bool ValidateRenderedType(object aObj);

		protected abstract void DoRenderObject(RendererMap aRendererMap, object aObj, TextWriter aWriter);
	}
}
