namespace Pilot.Xps.Entities
{
    public static class XpsServerConstants
    {
        /// <summary>
        /// The name under which the server exports the XPS service and the client asks for it.
        /// </summary>
        public const string XpsServiceName = "XpsService";
    }
}
