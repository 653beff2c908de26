/*
 * Renders SVG bytes into a WPF DrawingGroup with SharpVectors and reports success through its
 * return value instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Media;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace ProjectCloneWizard.Tools
{
	public class SvgConverterHelper
	{
		public static bool TryConvert(byte[] bytes, out DrawingGroup drawing)
		{
			drawing = null;
			// Null or empty input and any exception while reading return false with drawing left
			// null.
			if (bytes == null || bytes.Length == 0)
			{
				return false;
			}

			using (var stream = new MemoryStream(bytes))
			{
				try
				{
					var wpfSettings = new WpfDrawingSettings
					{
						IncludeRuntime = true,
						TextAsGeometry = false
					};

					var svgReader = new FileSvgReader(wpfSettings);
					drawing = svgReader.Read(stream);
				}
				catch (Exception)
				{
					return false;
				}
			}

			return true;
		}
	}
}
