/*
 * Choices naming which content of a document is used, original through empty.
 */
namespace Pilot.Xps.Domain
{
    public enum DocumentUsageArea
    {
        Original,
        TextOnly,
        ImagesOnly,
        GeometryOnly,
        TextAndGeometry,
        Signatures,
        Annotaitons,
        Empty
    }
}
