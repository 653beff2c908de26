namespace Pilot.Xps.Domain
{
    /// <summary>
    /// Namespaces and relationship types of an XPS package flavour; OxpsConstants gives the OpenXPS
    /// ones.
    /// </summary>
    internal abstract class XpsConstants
    {
        public const string OPEN_XPS_XMLN = "http://schemas.openxps.org/oxps/v1.0";

        public abstract string XpsXmlns { get; }

        public abstract string TypeFixedPresentation { get; }

        public abstract string TypeSignatureDefinitions { get; }
    }
}
