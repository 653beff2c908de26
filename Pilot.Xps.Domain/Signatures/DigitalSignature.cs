/*
 * Holds its own copy of the bytes of an XPS package that carries a signature. It reads the spot id
 * by opening those bytes as a package, and serializes only the raw byte array under one key.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Runtime.Serialization;

namespace Pilot.Xps.Domain.Signatures
{
    [Serializable]
    public class DigitalSignature : ISerializable
    {
        private readonly byte[] _rawBytes;

        public byte[] Data
        {
            // Returns a fresh copy on each read, so callers cannot change the stored bytes.
            get { return (byte[])_rawBytes.Clone(); }
        }
        public Guid SpotId
        {
            get
            {
                // Each read reopens the package from a copy of the bytes; nothing is cached
                // between reads.
                using (var ms = new MemoryStream(Data))
                {
                    using (var p = Package.Open(ms))
                    {
                        return XpsSignatureUtils.GetSignatureId(p);
                    }
                }
            }
        }

        public DigitalSignature(byte[] sourceBytes)
        {
            // Copies the input so that later changes to the caller's array do not reach this
            // object; a null array throws on Length.
            _rawBytes = new byte[sourceBytes.Length];
            sourceBytes.CopyTo(_rawBytes, 0);
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rawBytes", _rawBytes, typeof(byte[]));
        }

        /// <summary>
        /// Deserialization constructor that reads the key written by GetObjectData; a stored value
        /// of another type becomes null through the as cast.
        /// </summary>
        public DigitalSignature(SerializationInfo info, StreamingContext context)
        {
            _rawBytes =
                info.GetValue("rawBytes", typeof (byte[])) as byte[];
        }
    }
}
