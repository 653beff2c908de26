/*
 * Serializable exception type that passes a message and a process name to ContextException;
 * XpsSignatureManager.SignInternal rethrows it unchanged.
 */
using System;
using Welletec.Pilot.Common;

namespace Pilot.Xps.Domain.Signatures
{
    [Serializable]
    public class CertificateNotFoundException:ContextException
    {
        public CertificateNotFoundException(string message, string processName) : base(message, processName) { }
    }
}
