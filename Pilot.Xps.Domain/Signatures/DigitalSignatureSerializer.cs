/*
 * Converts a DigitalSignature to and from a BinaryFormatter stream held in memory.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pilot.Xps.Domain.Signatures
{
    internal static class DigitalSignatureSerializer
    {
        public static Stream Serialize(this DigitalSignature ds)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, ds);
            // The stream is left at its end. Deserialize rewinds to position 0, so a stream
            // returned here can be passed straight back in.
            return stream;
        }

        public static DigitalSignature Deserialize(Stream stream)
        {
            stream.Position = 0;
            var formatter = new BinaryFormatter();
            // The binder makes every type named in the stream resolve to DigitalSignature,
            // whatever assembly or type name is recorded.
            formatter.Binder = new DigitalSignatureBinder();
            var obj = formatter.Deserialize(stream);
            // Yields null if the deserialized object is not a DigitalSignature.
            return (obj as DigitalSignature);
        }

        private class DigitalSignatureBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                return typeof (DigitalSignature);
            }
        }
    }
}
