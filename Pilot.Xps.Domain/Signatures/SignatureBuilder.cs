/*
 * Prepares and applies signatures on an XPS document held in a DocumentContext. Each build step
 * copies the original stream into a new signatures stream, writes the downloaded definitions into
 * it, and merges the stored digital signatures. It then registers the stream and throws
 * SignatureException if the merge result is not OK. Display entries come from two sources, which
 * are combined with Union: entries for the files' spots, read from the signatures stream by the
 * settings, and entries for unsigned additional definitions from the part loader. The
 * position-based path narrows these to signable entries and hands them to XpsSignatureManager,
 * which signs them and returns the stored signatures.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Transport;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using System;

namespace Pilot.Xps.Domain.Signatures
{
    using SignResult = Entities.SignResult;

    class SignatureBuilder
    {
        private readonly IModifierBackend _backend;
        private readonly IXpsPartLoader _xpsPartLoader;
        private readonly IXpsSignatureSettings _settings;
        private readonly IPilotSignatureProxy _proxy;

        public SignatureBuilder(IModifierBackend backend, IXpsPartLoader xpsPartLoader)
        {
            _backend = backend;
            _xpsPartLoader = xpsPartLoader;
            // Settings share the same proxy, so rights and titles they report agree with the
            // checks made here.
            _proxy = new PilotSignatureProxy(_backend);
            _settings = new XpsSignatureSettings(_proxy);
        }

        internal IList<DigitalSignature> BuildSignatureWithRequestForAllPositions(
            DocumentContext context,
            INObject document,
            IEnumerable<int> positionIds,
            X509Certificate2 certificate)
        {
            // Signatures are merged into a copy of the original, and later reads use the
            // signatures area of the context.
            var signStream = context.CreateStream(DocumentUsageArea.Signatures);
            context.GetStream(DocumentUsageArea.Original).CopyTo(signStream);

            var allDigitalSignatures = _xpsPartLoader.DownloadSignatures(out IList<XpsSignatureDefinition> allDefinitions);
            XpsSignatureHelper.AddDefinitions(allDefinitions, signStream);

            SignResult mergeResult = XpsSignatureHelper.MergeDigitalSignatures(allDigitalSignatures, signStream);
            // Registration happens before the merge result is checked, so the stream is already
            // registered when the exception is thrown.
            signStream.Register();

            if (!XpsSignatureUtils.IsResultOk(mergeResult))
            {
                throw new SignatureException("This document contains invalid digital signatures. Error: " + mergeResult);
            }

            var signaturesToSign = document.ActualFileSnapshot.Files.SelectMany(f => f.Signatures);

            // Only spots requested for one of the given positions are kept; the same list decides
            // signing rights below.
            List<INSignature> signaturesFiltered = signaturesToSign.Where(v => positionIds.Contains(v.PositionId)).ToList();

            List<INFile> files = document.ActualFileSnapshot.Files.ToList();
            IList<SignatureDisplayParams> signatureDefinitionToSign = GetSignatureDefinitionToSign(files, signaturesFiltered, context);

            IEnumerable<SignatureDisplayParams> virtualSignatureDisplayParams = GetVirtualSignatureDisplayParams(files);

            // Union relies on SignatureDisplayParams equality (certificate, sign date, SignId,
            // signer name), so a virtual entry and a file entry agreeing on all four appear once,
            // with virtual entries first.
            var signatureDefinitions = virtualSignatureDisplayParams
                .Union(signatureDefinitionToSign)
                .Where(p => _proxy.CanSign(document, p.SignId, positionIds))
                .ToList();
            
            return SignAndSaveToDatabase(signatureDefinitions, document, context, certificate);
        }

        internal IList<SignatureDisplayParams> BuildSignatures(DocumentContext context, IList<INFile> files)
        {
            var signStream = context.CreateStream(DocumentUsageArea.Signatures);
            context.GetStream(DocumentUsageArea.Original).CopyTo(signStream);

            var allDigitalSignatures = _xpsPartLoader.DownloadSignatures(out IList<XpsSignatureDefinition> allDefinitions);
            XpsSignatureHelper.AddDefinitions(allDefinitions, signStream);

            SignResult mergeResult = XpsSignatureHelper.MergeDigitalSignatures(allDigitalSignatures, signStream);
            signStream.Register();

            if (!XpsSignatureUtils.IsResultOk(mergeResult))
            {
                throw new SignatureException("This document contains invalid digital signatures. Error: " + mergeResult);
            }

            var signaturesToSign = files.SelectMany(f => f.Signatures);

            // Passing false keeps every entry the settings return, whatever spots the files list.
            IList<SignatureDisplayParams> signatureDefinitionToSign = GetSignatureDefinitionToSign(files, signaturesToSign, context, false);

            IEnumerable<SignatureDisplayParams> virtualSignatureDisplayParams = GetVirtualSignatureDisplayParams(files);

            return virtualSignatureDisplayParams.Union(signatureDefinitionToSign).ToList();
        }

        /// <summary>
        /// Mutates the given entries: each is marked checked and added to the manager, which signs
        /// it with the certificate; the result is materialized into a list.
        /// </summary>
        internal IList<DigitalSignature> SignAndSaveToDatabase(List<SignatureDisplayParams> signatureDefinitions, INObject document, DocumentContext context, X509Certificate2 certificate)
        {
            var signatureManager = new XpsSignatureManager(_settings, context);

            // Every definition is marked checked, so the manager signs each one that is not signed
            // yet.
            signatureDefinitions.ForEach(sd =>
            {
                sd.IsChecked = true;
                signatureManager.Signatures.Add(sd);
            });

            return signatureManager.SignInternal(document, certificate, false).ToList();
        }

        /// <summary>
        /// With filtering, an entry without SignId is compared as Guid.Empty, so it survives only
        /// if some spot has an empty id.
        /// </summary>
        private IList<SignatureDisplayParams> GetSignatureDefinitionToSign(IList<INFile> files, IEnumerable<INSignature> signaturesToSign, DocumentContext context, bool withFilter = true)
        {
            var spotIds = signaturesToSign.Select(x => x.Id).ToList();
            var signaturesStream = context.GetStream(DocumentUsageArea.Signatures);

            IList<SignatureDisplayParams> signatures = _settings.GetSignatureDisplayParams(files, signaturesStream).ToList();
            if (withFilter)
                signatures = signatures.Where(x => spotIds.Contains(x.SignId ?? Guid.Empty)).ToList();

            return signatures;
        }

        /// <summary>
        /// Uses the first XPS-like file of the snapshot, and First throws when there is none; its
        /// spots become definitions written into the signatures stream, which is then registered.
        /// </summary>
        private void AddDefinitions(INObject currentFile, DocumentContext context)
        {
            IEnumerable<XpsSignatureDefinition> definitions = currentFile.ActualFileSnapshot.Files
                .First(x => FileExtensionHelper.IsXpsAlike(x.Name))
                .Signatures.Select(s => new XpsSignatureDefinition()
                {
                    SpotId = s.Id,
                    RequestedSigner = s.RequestedSigner,
                    Intent = s.Role,
                });

            var stream = context.ModifyStream(DocumentUsageArea.Signatures);
            XpsSignatureHelper.AddDefinitions(definitions.ToList(), stream);
            stream.Register();
        }

        /// <summary>
        /// Additional definitions with an empty Sign are unsigned; the query is deferred, so the
        /// backend and proxy calls run only when it is enumerated, such as inside Union.
        /// </summary>
        private IEnumerable<SignatureDisplayParams> GetVirtualSignatureDisplayParams(IList<INFile> files)
        {
            var result =
                from signature in _xpsPartLoader.GetAdditionalDefinitions()
                where string.IsNullOrEmpty(signature.Sign)
                select new SignatureDisplayParams
                {
                    Certificate = null,
                    RequestedSigner = signature.RequestedSigner,
                    SignerId = XpsSignatureUtils.Id2Guid(_backend.GetDatabaseId(), signature.PositionId),
                    CanUserSign = _proxy.CanSign(files, signature.ToXpsSignatureDefinition()),
                    IsSigned = false,
                    IsValid = false,
                    IsChecking = true,
                    SignId = signature.Id,
                    Role = signature.Role,
                    IsAdditional = true,
                };
            return result;
        }
    }
}
