/*
 * Answers signing questions about signature spots attached to a stored object's files: whether the
 * current person or a given set of positions may sign a spot, which signer identifier a spot maps
 * to, and what title to show for its signer. Every lookup finds the spot by id among the
 * signatures of the given files, or of the object's actual file snapshot, and drops spots whose
 * database id differs from the backend's. Signing rights also need any linked task to be started,
 * unless its type allows signing before that. The spot's position must then be held by the current
 * person or be in a supplied list. All data is read through the single backend passed to the
 * constructor.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Xps.Packaging;

namespace Pilot.Xps.Domain.Signatures
{
	internal class PilotSignatureProxy : IPilotSignatureProxy
	{
		public PilotSignatureProxy(IModifierBackend backend)
		{
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
		}

		public bool CanSign(INObject obj, XpsSignatureDefinition definition)
		{
			return CanSign(obj, definition.SpotId);
		}

        /// <summary>
        /// The displayed entry's SignId is the spot id, and an entry already marked signed is
        /// refused even when the person holds the position.
        /// </summary>
        public bool CanSign(INObject obj, SignatureDisplayParams displayParam)
        {
            return CanSign(obj, displayParam.SignId) && !displayParam.IsSigned;
        }

        public bool CanSign(IList<INFile> files, XpsSignatureDefinition definition)
        {
            return CanSign(files, definition.SpotId);
        }

		/// <summary>
		/// Returns null when the definition has no spot id, when no file holds the spot, when the
		/// spot belongs to another database, or when its position resolves to null or the Null
		/// unit; otherwise the backend database id and the unit id are packed into one Guid by
		/// Id2Guid.
		/// </summary>
		public Guid? GetSignerId(INObject obj, XpsSignatureDefinition signatureDefinition)
		{
			if (signatureDefinition == null || !signatureDefinition.SpotId.HasValue)
				return null;

			var signatureObject = GetSignature(signatureDefinition.SpotId.Value, obj);
			if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
				return null;

			INOrganisationUnit orgUnit = _backend.GetOrganisationUnit(signatureObject.PositionId);
			if (orgUnit == null || orgUnit.Equals(DOrganisationUnit.Null))
				return null;
			
			return XpsSignatureUtils.Id2Guid(_backend.GetDatabaseId(), orgUnit.Id);
		}

		/// <summary>
		/// Same resolution as the object overload, but the spot is searched only in the files
		/// passed in.
		/// </summary>
		public Guid? GetSignerId(IList<INFile> files, XpsSignatureDefinition signatureDefinition)
		{

			if (signatureDefinition == null || !signatureDefinition.SpotId.HasValue)
				return null;

			var signatureObject = GetSignature(signatureDefinition.SpotId.Value, files);
			if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
				return null;

			INOrganisationUnit orgUnit = _backend.GetOrganisationUnit(signatureObject.PositionId);
			if (orgUnit == null || orgUnit.Equals(DOrganisationUnit.Null))
				return null;
			
			return XpsSignatureUtils.Id2Guid(_backend.GetDatabaseId(), orgUnit.Id);
		}

		/// <summary>
		/// Unsigned case: the requested signer stands in as the fallback name with an empty
		/// position, and isSigned is false, so a known unit is titled with the person currently
		/// holding it.
		/// </summary>
		public string GetPersonTitleForDefinition(INObject obj, XpsSignatureDefinition signatureDefinition)
		{
			return GetReadablePersonTitle(obj.ActualFileSnapshot.Files.ToList(), signatureDefinition, signatureDefinition.RequestedSigner, string.Empty, false);
		}

		public string GetPersonTitleForDefinition(IList<INFile> files, XpsSignatureDefinition signatureDefinition)
		{
			return GetReadablePersonTitle(files, signatureDefinition, signatureDefinition.RequestedSigner, string.Empty, false);
		}

        /// <summary>
        /// Signed case: the recorded signer name and position are used, so the title names who
        /// actually signed.
        /// </summary>
        public string GetPersonTitleForSignature(INObject obj, XpsSignatureDefinition signatureDefinition, string signerName, string position)
        {
            return GetReadablePersonTitle(obj.ActualFileSnapshot.Files.ToList(), signatureDefinition, signerName, position, true);
        }

        public string GetPersonTitleForSignature(IList<INFile> files, XpsSignatureDefinition signatureDefinition, string signerName, string position)
        {
            return GetReadablePersonTitle(files, signatureDefinition, signerName, position, true);
        }

        public string GetReadablePersonTitle(INObject obj, XpsSignatureDefinition signatureDefinition, string signerName, string position, bool isSigned)
		{
			return GetReadablePersonTitle(obj.ActualFileSnapshot.Files.ToList(), signatureDefinition, signerName, position, isSigned);
		}

		/// <summary>
		/// Resolution order: no spot id gives GetTitle(signerName, position); a spot that is
		/// missing or from another database gives the signer name with "Unknown organization unit";
		/// a found unit, when signed, is titled from the unit if it is a Position, else from the
		/// non-empty position text, else from the unit title; when not signed, the backend's main
		/// person on that unit is used.
		/// </summary>
		private string GetReadablePersonTitle(IList<INFile> files, XpsSignatureDefinition signatureDefinition, string signerName, string position, bool isSigned)
		{
			if (signatureDefinition == null || !signatureDefinition.SpotId.HasValue)
				return OrganisationUtils.GetTitle(signerName, position);

			var signatureObject = GetSignature(signatureDefinition.SpotId.Value, files);
			if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
			    return OrganisationUtils.GetTitle(signerName, "Unknown organization unit");

			INOrganisationUnit orgUnit = _backend.GetOrganisationUnit(signatureObject.PositionId);
            
			if (orgUnit != null && !orgUnit.Equals(DOrganisationUnit.Null))
			{
			    if (isSigned)
			    {
			        // The transient person carries only the signer's display name, so the title
			        // shows the signer rather than the unit's current holder.
			        var dPerson = new DPerson() { DisplayName = signerName };
			        if (orgUnit.Kind == OrgUnitKind.Position)
			            return OrganisationUtils.GetTitle(orgUnit, dPerson);
			        if (!string.IsNullOrEmpty(position))
			            return OrganisationUtils.GetTitle(signerName, position);
			        return OrganisationUtils.GetTitle(OrganisationUtils.GetActualDisplayName(dPerson), orgUnit.Title);
			    }
			    var person = _backend.GetMainPersonOnPosition(orgUnit.Id);
				return OrganisationUtils.GetTitle(orgUnit, person);
			}

			return OrganisationUtils.GetTitle(signerName, "Unknown organization unit");
		}

		/// <summary>
		/// Checks in order: spot id present, spot found in this database, linked task started, then
		/// the current person's positions include the spot's position; any failed step returns
		/// false.
		/// </summary>
		private bool CanSign(INObject obj, Guid? spotId)
		{
			if (!spotId.HasValue)
				return false;

			var signatureObject = GetSignature(spotId.Value, obj);
			if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
				return false;

			// An empty ObjectId means the spot is tied to no task, so the task-state check is
			// skipped.
			if(signatureObject.ObjectId != Guid.Empty && !IsRelatedTaskStarted(signatureObject.ObjectId))
				return false;

            INPerson currentPerson = _backend.CurrentPerson();
            return currentPerson.Positions.Contains(signatureObject.PositionId);
		}

        /// <summary>
        /// Same checks as the object overload, but the spot is searched only in the given files.
        /// </summary>
        private bool CanSign(IList<INFile> files, Guid? spotId)
        {
            if (!spotId.HasValue)
                return false;

            var signatureObject = GetSignature(spotId.Value, files);
            if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
                return false;

            if (signatureObject.ObjectId != Guid.Empty && !IsRelatedTaskStarted(signatureObject.ObjectId))
                return false;

            INPerson currentPerson = _backend.CurrentPerson();
            return currentPerson.Positions.Contains(signatureObject.PositionId);
        }

        /// <summary>
        /// Takes the first match across files in list order, so if two files share a spot id the
        /// earlier file wins.
        /// </summary>
        private INSignature GetSignature(Guid spotId, IList<INFile> files)
        {
            return files.SelectMany(f => f.Signatures).FirstOrDefault(x => x.Id == spotId);
        }

        /// <summary>
        /// Like the private overload, but checks the caller's position list instead of the current
        /// person; a null list returns false instead of throwing.
        /// </summary>
        public bool CanSign(INObject obj, Guid? spotId, IEnumerable<int> positionIds)
        {
            if (!spotId.HasValue)
                return false;

            if (positionIds == null)
                return false;

            var signatureObject = GetSignature(spotId.Value, obj);
            if (signatureObject == null || signatureObject.DatabaseId != _backend.GetDatabaseId())
                return false;

            if (signatureObject.ObjectId != Guid.Empty && !IsRelatedTaskStarted(signatureObject.ObjectId))
                return false;

            return positionIds.Contains(signatureObject.PositionId);
        }

        private INSignature GetSignature(Guid spotId, INObject obj)
        {
            return obj.ActualFileSnapshot.Files.SelectMany(f => f.Signatures).FirstOrDefault(x => x.Id == spotId);
        }

        /// <summary>
        /// A task with no "state" attribute, a null state or the revoked state is not started; the
        /// none state counts only when the task type allows it, and every other state counts as
        /// started.
        /// </summary>
        private bool IsRelatedTaskStarted(Guid taskId)
        {
            var taskObject = _backend.GetObject(taskId);
            if (taskObject.Attributes.TryGetValue("state", out DValue stateValue))
            {
                if (!stateValue.GuidValue.HasValue || stateValue.GuidValue.Value == SystemStates.TASK_REVOKED_STATE_ID)
                   return false;
                var noneState = stateValue.GuidValue.Value == SystemStates.NONE_STATE_ID;

                if (!noneState || AllowSigningNotStarted(taskObject))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The type attribute's Configuration must equal "&lt;True/&gt;" exactly; a missing
        /// attribute or any other text means signing in the none state is refused.
        /// </summary>
        private bool AllowSigningNotStarted(INObject taskObject)
        {
            var taskType = _backend.GetType(taskObject.TypeId);
            var allowSigningAtNoneState = taskType.Attributes.FirstOrDefault(x => x.Name == "AllowSigningAtNoneState");
            return allowSigningAtNoneState != null && allowSigningAtNoneState.Configuration == "<True/>";
        }

        /// <summary>
        /// Shared by every lookup; set once in the constructor and never null afterwards.
        /// </summary>
        private readonly IModifierBackend _backend;
    }
}
