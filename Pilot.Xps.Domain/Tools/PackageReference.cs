/*
 * Keeps a package registered in PackageStore under a URI for as long as the reference lives. The
 * registration is removed on Dispose or, if Dispose is never called, by the finalizer.
 */
using System;
using System.IO.Packaging;

namespace Pilot.Xps.Domain.Tools
{
    /// <summary>
    /// Хранит список загруженных пакетов(открытых документов)
    /// </summary>
    sealed class PackageReference : IDisposable
    {
        private readonly Uri _uri;

        public PackageReference(Package package, Uri uri)
        {
            // AddPackage runs before _uri is set, so if it throws, _uri stays null and the
            // finalizer removes nothing.
            PackageStore.AddPackage(uri, package);
            _uri = uri;
        }

        ~PackageReference()
        {
            ReleasePackage();
        }

        public void Dispose()
        {
            ReleasePackage();
            GC.SuppressFinalize(this);
        }

        private void ReleasePackage()
        {
            if (_uri != null)
                PackageStore.RemovePackage(_uri);
        }
    }
}
