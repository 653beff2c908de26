using Welletec.Pilot.Common.Connection;

namespace Pilot.Xps.Connection.Client
{
    /// <summary>
    /// Opens the connection to the document server and hands out its remote API.
    /// </summary>
    public class ClientApi
    {
        private readonly ServerConnection _connection = new ServerConnection();

        public void Connect(IConnectionSettings settings)
        {
            _connection.Open(settings.ConnectionParams, settings.LicenseCode);
        }

        public IRepository GetRemoteApi()
        {
            return _connection;
        }
    }
}
