/*
 * A graphic-layer item as a displayable WPF element plus its data stream.
 */
using System.IO;
using System.Windows;

namespace Pilot.Xps.Domain
{
    public interface IGraphicLayerElementContent
    {
        FrameworkElement Element { get; }

        Stream GetStream();
    }
}
