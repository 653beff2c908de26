/*
 * Builds graphic-layer content from a content type name and stream.
 */
using System.IO;

namespace Pilot.Xps.Domain.GraphicLayer
{
    internal interface IGraphicElementContentFactory
    {
        IGraphicLayerElementContent MakeContent(string contentType, Stream stream);
    }
}
