using System.Collections.ObjectModel;
using System.IO;
using Welletec.Pilot.DataClasses;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace Pilot.Xps.Domain.Signatures
{
    /// <summary>
    /// Reads signature display parameters from a document and places signatures on its pages.
    /// </summary>
    internal interface IXpsSignatureSettings
    {
        /// <summary>
        /// Загружает все параметры подписей из объекта
        /// </summary>
        /// <param name="document">Объект</param>
        /// <param name="xpsStream">Поток данных объекта, из которого могут быть извлечены XPS Signature Definition, для подписей заготовок</param>
        /// <returns></returns>
        Collection<SignatureDisplayParams> GetSignatureDisplayParams(INObject document, Stream xpsStream);
        /// <summary>
        /// Same as the overload above, but works from the document's file list instead of the
        /// object. xpsStream plays the same role here: it supplies signature definitions for
        /// template signatures.
        /// </summary>
        Collection<SignatureDisplayParams> GetSignatureDisplayParams(IList<INFile> files, Stream xpsStream);

        /// <summary>
        /// Проставляет подписи (если они есть) на каждой странице в документе
        /// </summary>
        /// <param name="document"></param>
        /// <param name="signatureDisplayParams">если actualizeSignatures = false, то подписи будут доплнены к существующим</param>
        /// <param name="context">Контекст документа</param>
        /// <param name="cert">Сертификат для подписи. Если null, то используется сертификат подписанта</param>
        /// <param name="actualizeSignatures">Игнорировать подписи и ставить новую</param>
        /// <returns>набор установленных Display Params</returns>
        Collection<SignatureDisplayParams> SignAs(INObject document, IList<SignatureDisplayParams> signatureDisplayParams, DocumentContext context, X509Certificate2 cert, bool actualizeSignatures);
    }
}
