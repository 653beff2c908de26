using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using Pilot.Xps.Domain.Tools;
using Pilot.Xps.Domain.Windows;

namespace Pilot.Xps.Domain
{
    using System.Windows.Xps.Packaging;

    internal static class PackageExt
    {
        /// <summary>
        /// Selects parts whose content type is an XPS fixed page and sorts them by URI text with
        /// NaturalComparer, so page order follows the part names.
        /// </summary>
        public static List<PackagePart> GetPages(this Package package)
        {
            // Обеспечиваем порядок страниц для нумерации из имен .fdoc файлов
            return package.GetParts()
                .Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                .OrderBy(x => x.Uri.ToString(), new NaturalComparer()).ToList();
        }

        /// <summary>
        /// The overloads differ only in compression: this one uses Normal, and
        /// WithRegisteredNotCompressed turns compression off.
        /// </summary>
        public static void WithRegistered(this Package package, Action<XpsDocument> action)
        {
            package.WithRegistered(CompressionOption.Normal, action);
        }

        public static void WithRegisteredNotCompressed(this Package package, Action<XpsDocument> action)
        {
            package.WithRegistered(CompressionOption.NotCompressed, action);
        }

        public static void WithRegistered(this Package package, CompressionOption co, Action<XpsDocument> action)
        {
            var uri = GetRandomPackageUri();
            using (new PackageReference(package, uri))
            {
                using (var doc = new XpsDocument(package, co, uri.AbsoluteUri))
                {
                    action(doc);
                }
            }
        }

        public static T WithRegistered<T>(this Package package, CompressionOption co, Func<XpsDocument, T> action)
        {
            var uri = GetRandomPackageUri();
            using (new PackageReference(package, uri))
            {
                using (var doc = new XpsDocument(package, co, uri.AbsoluteUri))
                {
                    // Returning inside both using blocks still disposes the document and the
                    // reference before the value reaches the caller.
                    return action(doc);
                }
            }
        }

        private static Uri GetRandomPackageUri()
        {
            return new Uri("memorystream://" + Guid.NewGuid());
        }
    }
}
