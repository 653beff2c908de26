/*
 * Supplies the license code and connection parameters for opening the server connection.
 */
using Welletec.Pilot.Common.Connection;

namespace Pilot.Xps.Connection
{
    public interface IConnectionSettings
    {
        int LicenseCode { get; }
        ConnectionParams ConnectionParams { get; set; }
    }
}
