// Stand-in for the document server's client connection library (Welletec.Pilot.Common.Connection,
// .DataProtection). The real server is not to be had here; this stand-in carries the server's licence
// check, which refuses every licence.
using System;
using System.Security;

namespace Welletec.Pilot.Common.Connection
{
    public class ConnectionParams
    {
        public string Server { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
    }

    /// <summary>
    /// The server's remote API for executing server commands.
    /// </summary>
    public interface IRepository
    {
        T GetServerCommandProxy<T>(string commandName) where T : class;
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A connection to the document server. Opening it passes the server's licence check, which
    /// refuses here.
    /// </summary>
    public class ServerConnection : IRepository
    {
        public bool IsOpen { get; private set; }

        public void Open(ConnectionParams connectionParams, int licenseCode)
        {
            if (!Uri.TryCreate(connectionParams?.Server, UriKind.Absolute, out _))
                throw new ArgumentException("Server address is not set", nameof(connectionParams));
            if (string.IsNullOrEmpty(connectionParams.UserName))
                throw new ArgumentException("User name is not set", nameof(connectionParams));
            throw new LicenseException($"The server refused the licence (code {licenseCode}): no licence is available for this connection");
        }

        public T GetServerCommandProxy<T>(string commandName) where T : class
        {
            if (!IsOpen)
                throw new InvalidOperationException($"Cannot call server command '{commandName}': the connection is not open");
            throw new NotSupportedException("Server commands are not available");
        }
    }
}

namespace Welletec.Pilot.Common.DataProtection
{
    public static class SecureStringEx
    {
        public static SecureString ConvertToSecureString(string value)
        {
            var result = new SecureString();
            foreach (var c in value ?? string.Empty)
                result.AppendChar(c);
            result.MakeReadOnly();
            return result;
        }
    }
}
