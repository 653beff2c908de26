/*
 * Stream base type that adds a registration flag and a Register method.
 */
using System.IO;

namespace Pilot.Xps.Domain
{
    public abstract class RegistrableStream : Stream
    {
        public abstract bool IsRegistered { get; }

        public abstract void Register();
    }
}
