/*
 * Answers signature questions for a document given either as an object or as a list of its files.
 * It tells whether signing is allowed for a definition, display parameters or positions, and who
 * the designated signer is. It also gives how to title a person for a definition or a made
 * signature.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.Signatures
{
    using System.Windows.Xps.Packaging;

    internal interface IPilotSignatureProxy
    {
        bool CanSign(INObject obj, XpsSignatureDefinition definition);
        bool CanSign(INObject obj, SignatureDisplayParams displayParam);
        bool CanSign(INObject obj, Guid? spotId, IEnumerable<int> positionIds);
        /// <summary>
        /// Nullable, since a definition may have no signer id.
        /// </summary>
        Guid? GetSignerId(INObject obj, XpsSignatureDefinition signatureDefinition);
        Guid? GetSignerId(IList<INFile> files, XpsSignatureDefinition signatureDefinition);
        string GetPersonTitleForDefinition(INObject obj, XpsSignatureDefinition signatureDefinition);
        string GetPersonTitleForDefinition(IList<INFile> files, XpsSignatureDefinition signatureDefinition);
        string GetPersonTitleForSignature(INObject obj, XpsSignatureDefinition signatureDefinition, string signerName, string position);
        string GetPersonTitleForSignature(IList<INFile> files, XpsSignatureDefinition signatureDefinition, string signerName, string position);
        /// <summary>
        /// Unlike the other title methods, this one takes whether the signature is already made, so
        /// the text can differ for signed and unsigned states.
        /// </summary>
        string GetReadablePersonTitle(INObject obj, XpsSignatureDefinition signatureDefinition, string signerName, string position, bool isSigned);
        bool CanSign(IList<INFile> files, XpsSignatureDefinition toXpsSignatureDefinition);
    }
}
