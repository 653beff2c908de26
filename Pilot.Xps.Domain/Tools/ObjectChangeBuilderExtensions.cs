/*
 * Replaces a file in an object change. The first overload looks up an existing file by name in the
 * change's new file snapshot and deletes it if found, while the second deletes by id without
 * checking. Both then add the file described by document and fileStorageProvider.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Pilot.Xps.Domain.Tools
{
    public static class ObjectChangeBuilderExtensions
    {
        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, string filename, IFileStorageProvider fileStorageProvider)
        {
            var oldFile = builder.Change.New.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name == filename);
            if (oldFile != null)
                builder.DeleteFile(oldFile.Id);
            return builder.AddFile(document, fileStorageProvider);
        }

        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, Guid fileId, IFileStorageProvider fileStorageProvider)
        {
            builder.DeleteFile(fileId);
            return builder.AddFile(document, fileStorageProvider);
        }
    }
}
