// Stand-in for the web server's plug-in SDK (Pilot.WebServer.SDK.Data): the document data the web
// server hands to a plug-in.
using System;
using System.Collections.Generic;

namespace Pilot.WebServer.SDK.Data
{
    public enum CadesType
    {
        NA,
        CAdES_BES,
        CAdES_T,
        CAdES_C,
        CAdES_X_Long_Type_1
    }

    public interface IType
    {
        string Name { get; }
    }

    public interface IObject
    {
        string Id { get; }
        IType Type { get; }
        IFilesSnapshot ActualFileSnapshot { get; }
        IEnumerable<IFilesSnapshot> PreviousFileSnapshots { get; }
    }

    public interface IFilesSnapshot
    {
        DateTime Created { get; }
        IEnumerable<IFile> Files { get; }
    }

    public interface IFile
    {
        Guid Id { get; }
        string Name { get; }
        long Size { get; }
        DateTime Created { get; }
        IEnumerable<ISignatureRequest> SignatureRequests { get; }
    }

    public interface ISignatureRequest
    {
        string Role { get; }
        IEnumerable<string> Signs { get; }
        CadesType LastSignCadesType { get; }
    }
}
