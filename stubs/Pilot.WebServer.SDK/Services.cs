// Stand-in for the web server's plug-in SDK (Pilot.WebServer.SDK): the services the web server hands
// to a plug-in. The web server implements them.
using System;
using System.Collections.Generic;
using System.IO;

namespace Pilot.WebServer.SDK
{
    public interface IFileLoader
    {
        byte[] Download(Guid fileId, long size);
    }

    public interface ISettingsStore
    {
        IEnumerable<string> GetCommonSetting(string key);
    }

    public interface IModifierProvider
    {
        IModifier NewModifier();
    }

    public interface IModifier
    {
        IObjectBuilder Edit(Guid objectId);
        void Apply();
    }

    public interface IObjectBuilder
    {
        IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified, DateTime version, out Guid id);
        IObjectBuilder ReplaceFile(string name, Stream stream, Guid fileId, DateTime created, DateTime accessed, DateTime modified, DateTime version);
    }
}
