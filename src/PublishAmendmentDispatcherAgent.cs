/*
 * Publishes a tender amendment to the community tendering service from an outbox item whose XML
 * body names the amendment, the user and company, the culture and several switches. SendItem loads
 * the amendment and its procedure entities, persists a new receipt on it, archives the serialized
 * amendment and any changed questionnaire, and turns the stored amendment details into readable
 * notice details. Inside one transaction scope it reuses or sends the supplier message, deletes
 * the request data and may archive a public copy of that message, then sends everything in one
 * PublishAmendment call. Publicity amendments rebuild award details first, and exceptions in this
 * work become error delivery reports.
 */
namespace Fenlalio.Communication.Library.PublishAmendmentDispatcherAgent{
	using System;
	using System.Transactions;
	using System.Collections.Generic;
	using System.Linq;
	using Fenlalio.CommonLibrary.Common;
	using Fenlalio.CommonLibrary.Entities.Channels;
	using NextWay.Entities.Marketplace.Operations;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Entities.Marketplace.ProcedureProfile;
	using Fenlalio.CommonLibrary.Entities.Messages;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using Fenlalio.CommonLibrary.Entities.Communications;
	using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
	using NextWay.Entities.Marketplace.TenderingSupport;
	using System.Xml.Serialization;
	using System.IO;
	using NextWay.Services.Community.Contracts.Tendering;
	using NextWay.Services.Community.Contracts.Tendering.Generated;
	using NextWay.Archive.Client;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.FlexibleSearch;
	using Fenlalio.CommonLibrary.BusinessTransactions;
	using Fenlalio.CommonLibrary.Collections;
	using Fenlalio.CommonLibrary.Entities.Messages.BusinessTransactions;
	using Fenlalio.CommonLibrary.Entities.Documents.BusinessTransactions;
	using Fenlalio.CommonLibrary.SOA;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;
	using Fenlalio.CommonLibrary.Services.Contracts.Documents;
	using Fenlalio.CommonLibrary.Services.Contracts.Documents.Generated;
	using System.ServiceModel;
	using Fenlalio.Translator.Services.Contracts.Core;
	using NextWay.BLTemplate.Entities.Helpers;
	using Fenlalio.ReferenceData.Entities.Core;
	using System.Text;
	using Fenlalio.CommonLibrary.Services;
	using NextWay.Entities.Marketplace.References;
	using System.Xml;
	using Fenlalio.CommonLibrary.Entities.Common;
	using Fenlalio.CommonLibrary.EntitiesBase.Helpers;
	using NextWay.ProcurementProcedureProfile.Engine.Entities;
	using NextWay.Entities.Marketplace.Helpers;
	using NextWay.Communication.Dispatcher.Client;
	using Fenlalio.Communication.Library.DispatcherAgent;
	using NextWay.Services.Community.Contracts;
	using Fenlalio.CommonLibrary.Services.Implementation.Vortalreceiver;
	using Fenlalio.CommonLibrary.Services.Implementation.Documents;
	using Fenlalio.CommonLibrary.Services.Implementation.Common;
	using Fenlalio.CommonLibrary.Serialization;
	using NextWay.ReferenceData.Entities.Client.Helpers;


    /// <summary>
    /// Agent to publish an amendment based on the xml content of the outbox item
    /// </summary>
	public class PublishAmendmentDispatcherAgent : DispatcherAgentBase
	{
		/// <summary>
		/// Sends the item.
		/// </summary>
		/// <param name="item">Outbox item being dispatched.</param>
		/// <param name="targetRecipients">Target recipients of the outbox item</param>
		/// <param name="isAsyncCall">if set to <c>true</c> asyncronous call.</param>
		/// <returns>Delivery reports of the outbox item dispatch.</returns>
		public override System.Collections.Generic.IEnumerable<Fenlalio.Communication.Library.DispatcherAgent.DeliveryReport> SendItem(Fenlalio.CommonLibrary.Entities.Communications.OutboxItem item, System.Collections.Generic.IEnumerable<Fenlalio.CommonLibrary.Entities.Communications.CommunicationAddress> targetRecipients, bool isAsyncCall)
        {
			// Collects the outcome entries of this dispatch and is returned as the method's
			// result. A success entry is added when the service reports Success, and an error
			// entry is added when the service fails or anything inside the try block throws.
			var deliveryReports = new List<DeliveryReport>();

			// The outbox content is parsed before the try block starts. Malformed XML, a missing
			// PublishAmendment element or any missing child element below therefore throws out of
			// SendItem itself instead of becoming an error delivery report.
			XmlDocument body = new XmlDocument();
            body.LoadXml(((OutboxItemGenerated)item).ContentData);

            // Each field is read through the XmlNode indexer, which returns null for an absent
            // child, so every element read here is required. InnerXml returns the element's inner
            // markup, so text containing an ampersand comes back escaped, as "&amp;" rather than
            // "&".
            string amendmentUniqueIdentifier = body["PublishAmendment"]["amendmentUniqueIdentifier"].InnerXml;
            string companyCode = body["PublishAmendment"]["companycode"].InnerXml;
            string userCode = body["PublishAmendment"]["usercode"].InnerXml;
            string contractNoticeFileId = body["PublishAmendment"]["contractNoticeFileId"].InnerXml;
			string cultureCode = body["PublishAmendment"]["cultureCode"].InnerXml;
			string languageCode = body["PublishAmendment"]["languageCode"].InnerXml;
			// Stays null unless the public message copy is archived further down. The value is
			// passed unchanged as PublicMessageFileId, so null tells the service there is no
			// public message file.
			string messageArchiveID = null;

			// Convert.ToInt64 throws FormatException for text that is not an integer, such as an
			// empty element, so a request data id must be present. The value selects the request
			// data deleted inside the transaction below.
			long? dataID = Convert.ToInt64(body["PublishAmendment"]["dataId"].InnerXml);

            // Convert.ToBoolean accepts "true" or "false" in any letter case and ignores
            // surrounding whitespace, while "1" or "yes" throws FormatException. This flag decides
            // whether a public copy of the amendment message is archived and referenced on the
            // publish request.
            bool sendPublicMessage = System.Convert.ToBoolean(body["PublishAmendment"]["createPublicMessageInContractNotice"].InnerXml);
			string contractNoticeIdentifier = body["PublishAmendment"]["contractNoticeUniqueIdentifier"].InnerXml;


            // Passed to SendMessageToSuppliers. False hands the message to the dispatcher for
            // related procedure profile instances, and true addresses it to each non-removed
            // invited party's announcements box instead.
            bool sendNotificationOnlyToInvitedParties = System.Convert.ToBoolean(body["PublishAmendment"]["sendNotificationOnlyToInvitedParties"].InnerXml);


            // Drives no decision here and is copied as is onto the publish request message sent to
            // the tendering service.
            string stateLabelTranslatorKey = body["PublishAmendment"]["stateLabelTranslatorKey"].InnerXml;


            // Gates the three questionnaire blocks below. The questionnaire is converted,
            // serialized and archived only when this flag is true and the request data has at
            // least one data sheet division.
            bool hasChangesInQuestionnaire = Convert.ToBoolean(body["PublishAmendment"]["hasChangesInQuestionnaire"].InnerXml);


			// Every delivery report in this method is recorded against the item's first recipient.
			// First throws InvalidOperationException when the item has no recipients, and because
			// this runs before the try block, that exception leaves SendItem.
			CommunicationAddress targetRecipient = ((OutboxItemGenerated)item).Recipients.First();


			// Everything from here on is covered by the catch at the end, which records the
			// exception text as an error report instead of rethrowing. Work finished before the
			// throw, such as the persisted receipt or files already uploaded to the archive, is
			// not undone by that catch.
			try
            {
				// The lookups form a chain and must run in this order. The details are fetched by
				// the amendment's Id, the procedure request by the amendment's request identifier,
				// and the buyer dossier and procedure profile instance by fields of that request.
				// Only the contract notice reference is found independently, from the identifier
				// in the payload.
				RequestAmendment amendment = ((RequestAmendmentRepositoryGenerated)RequestAmendmentGenerated.Repository).GetByUniqueIdentifier(amendmentUniqueIdentifier);

                EntityList<RequestAmendmentDetail> requestAmendmentDetail = ((RequestAmendmentDetailRepositoryGenerated)RequestAmendmentDetailGenerated.Repository).ByRequestAmendmentDetails(((BaseEntity)amendment).Id);
				ProcedureRequest procRequest = ProcedureRequestGenerated.Repository.GetByUniqueIdentifier(((RequestAmendmentGenerated)amendment).ProcedureRequestUniqueIdentifier);
				BuyerDossier buyerDossier = ((BuyerDossierRepositoryGenerated)BuyerDossierGenerated.Repository).GetByUniqueIdentifier(((ProcedureRequestGenerated)procRequest).BuyerDossierUniqueIdentifier);
				ProcedureProfileInstance ppi = ((ProcedureProfileInstanceRepositoryGenerated)ProcedureProfileInstanceGenerated.Repository).GetProcedureProfileInstanceByUniqueIdentifier(((ProcedureRequestGenerated)procRequest).PPI);
				ContractNoticeRef contractNotice = ((ContractNoticeRefRepositoryGenerated)ContractNoticeRefGenerated.Repository).GetContractNoticeRefByUniqueIdentifier(contractNoticeIdentifier);

				// The receipt and effective date are assigned and persisted before the amendment
				// is serialized for the archive, so the uploaded XML comes from an entity that
				// already carries both. The effective date is the outbox item's timestamp, not the
				// time of dispatch.
				FenlalioReceipt receipt = this.CreateReceiptFromProcedure(procRequest);
				((RequestAmendmentGenerated)amendment).PublishReceipt = receipt;
				((RequestAmendmentGenerated)amendment).EffectiveDate = ((OutboxItemGenerated)item).Timestamp;
				((BaseEntity)amendment).Persist();


				// This copy from ApplyRequestAmendmentBusinessTransaction.CloneReceipt is
				// transformed by VortalreceiverServiceAdapter and placed on the publish request.
				// The receipt object itself stays attached to the persisted amendment.
				FenlalioReceipt receiptWithoutTuples = NextWay.BLTemplate.Entities.Tendering.BusinessTransactions.ApplyRequestAmendmentBusinessTransaction.CloneReceipt(((RequestAmendmentGenerated)amendment).PublishReceipt);

				// Returns the archive file id of the serialized amendment, which becomes the
				// RequestAmendment field of the publish request.
				string requestAmendmentFileId = SerializeRequestAmendmentAndUploadToArchive(amendment);


                // The updated contract notice is not rebuilt here. It is read back from the public
                // archive file named in the payload and deserialized with XmlSerializer, so that
                // file must hold a serialized ContractNoticeDataContract. Its schedule, message
                // box address and request identifier feed the steps below, and the object itself
                // is sent as UpdatedContractNotice.
                ContractNoticeDataContract contractNoticeAfterChanges = null;
                NextWay.Archive.Client.ClientArchive archiveManager = new NextWay.Archive.Client.ClientArchive();
                var contractNoticeFileData = archiveManager.RetrievePublicFileData(contractNoticeFileId);
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(NextWay.Services.Community.Contracts.Tendering.ContractNoticeDataContract));
                // The bytes are wrapped in a StreamReader so XmlSerializer reads them as text. The
                // reader detects the encoding from a byte order mark when one is present and
                // otherwise reads UTF-8.
                using (var stream = new MemoryStream(contractNoticeFileData))
                using (var reader = new StreamReader(stream))
                {
                    contractNoticeAfterChanges = serializer.Deserialize(reader) as ContractNoticeDataContract;
                }

                // ConvertItemsToQuestions changes the in-memory data sheet divisions. It runs
                // before the serialization block so the archived questionnaire is built from the
                // converted divisions. With a null Data or no divisions, nothing is converted and
                // NewQuestionnaire stays null.
                if (hasChangesInQuestionnaire && ((ProcedureRequestGenerated)procRequest).Data != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions.Count > 0)
                {
                    ((ProcedureRequestGenerated)procRequest).Data.ConvertItemsToQuestions();
                }


                byte[] NewRequestDataSheetDivision = null;
				string newQuestionnaire = null;
                if (hasChangesInQuestionnaire && ((ProcedureRequestGenerated)procRequest).Data != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions.Count > 0)
                {
                    // Serializes the same divisions the previous block converted. The bytes are
                    // kept only for the archive upload that follows.
                    NewRequestDataSheetDivision = NextWay.ProcurementProcedureProfile.Engine.Entities.ProcedureProfileHelper.
                        SerializeQuestionnaire(((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions);
                }

				if (hasChangesInQuestionnaire && ((ProcedureRequestGenerated)procRequest).Data != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions != null && ((RequestDataGenerated)((ProcedureRequestGenerated)procRequest).Data).DataSheetDivisions.Count > 0)
                {
					// Stored as a public archive file named after the request data's unique
					// identifier. The returned id is sent as NewQuestionnaire.
					newQuestionnaire = StorePublicFileInArchive(((UniqueIdentifiedBaseEntity)((ProcedureRequestGenerated)procRequest).Data).UniqueIdentifier, NewRequestDataSheetDivision);
                }



                // Converts each existing schedule date of the updated notice from its update shape
                // into the plain date shape the publish request expects, copying the properties
                // one by one. A property added to ContractNoticeDateUpdateDataContract is dropped
                // here unless it is also copied. Only ExistingEntities are read, so Schedule and
                // its ExistingEntities must not be null.
                CustomListDataContract<ContractNoticeDateDataContract> newOrModifiedDates = new CustomListDataContract<ContractNoticeDateDataContract>();
                foreach (ContractNoticeDateUpdateDataContract contractNoticeDateUpdateDataContract in ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDataContractGenerated)contractNoticeAfterChanges).Schedule.ExistingEntities.Items)
				{
                    ContractNoticeDateDataContract newOrModifiedDate = new ContractNoticeDateDataContract();
                    ((EntityDataContract)newOrModifiedDate).AuditFields = ((EntityDataContract)contractNoticeDateUpdateDataContract).AuditFields;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).ContractNoticeScheduleId = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).ContractNoticeScheduleId;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).ExtensionData = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).ExtensionData;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).Id = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).Id;
                    ((EntityDataContract)newOrModifiedDate).InternalUID = ((EntityDataContract)contractNoticeDateUpdateDataContract).InternalUID;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).Label = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).Label;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).LabelTranslatorKey = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).LabelTranslatorKey;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).OpeningEnvelopeIndex = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).OpeningEnvelopeIndex;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).Order = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).Order;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).RequestUniqueName = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).RequestUniqueName;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).SelectedDateTime = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).SelectedDateTime;
                    ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateDataContractGenerated)newOrModifiedDate).Type = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).Type;
                    ((EntityDataContract)newOrModifiedDate).VersionNumber = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDateUpdateDataContractGenerated)contractNoticeDateUpdateDataContract).VersionNumber;
                    // One date contract is added per existing schedule entry, in the same order.
                    // An empty schedule therefore yields an empty UpdatedContractNoticeSchedule.
                    newOrModifiedDates.Add(newOrModifiedDate);
                }


                // Receives one notice detail per stored RequestAmendmentDetail, in the order the
                // repository returned them.
                CustomListDataContract<AmendmentNoticeDetailDataContract> details = new CustomListDataContract<AmendmentNoticeDetailDataContract>();


				// The currency and decimal places come from the procedure request reached through
				// the amendment's own navigation property. The currency code is appended after
				// every estimated value reformatted below.
				string ppiCurrency = ((ProcedureRequestGenerated)((RequestAmendmentGenerated)amendment).ProcedureRequest).ProcedureCurrencyCode;
				// Builds a standard numeric format string. Three totals decimal places give "N3",
				// and a null value falls back to 2, giving "N2". With "N2", a value of 1234.5 is
				// later written as "1,234.50" in a culture using a comma group separator and a
				// point decimal separator.
				string formatNumber = "N" + (((ProcedureRequestGenerated)((RequestAmendmentGenerated)amendment).ProcedureRequest).TotalsDecimalPlaces != null ? ((ProcedureRequestGenerated)((RequestAmendmentGenerated)amendment).ProcedureRequest).TotalsDecimalPlaces : (short)2);

				// Line values attached to this amendment. Only entries keyed "ItemCode" and
				// "Description" are used, to label line changes by their line id.
				PagedList<GetByAmendmentIdQueryResultSet> lines = ((BusinessItemLineValueRepositoryGenerated)BusinessItemLineValueGenerated.Repository).GetByAmendmentId(((BaseEntity)amendment).Id);
				

				// Each detail's raw values are copied first. One of three branches may then
				// overwrite them with readable text: a change on an existing item (TargetPIMId
				// set), a newly added item (NewPIMId set), or a field change with neither. The
				// estimated value formatting after the branches applies in all three cases.
				foreach (RequestAmendmentDetail amendDet in requestAmendmentDetail)
				{
					AmendmentNoticeDetailDataContract amendDetDataContract = new AmendmentNoticeDetailDataContract();

					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetPIMId = ((RequestAmendmentDetailGenerated)amendDet).TargetPIMId;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetOutlineId = ((RequestAmendmentDetailGenerated)amendDet).TargetOutlineId;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetLineId = ((RequestAmendmentDetailGenerated)amendDet).TargetLineId;

					// Enum.Parse maps the entity enum to the data contract enum by member name, so
					// both enums must define the same names. A name missing from the contract enum
					// throws ArgumentException, and the whole dispatch ends as an error report.
					// The same holds for the change type, contract document change type and
					// attestation type conversions below.
					if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName != null)
					{
						((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetFieldName = (AmendmentNoticeDetailFieldTypeDataContract)Enum.Parse(typeof(AmendmentNoticeDetailFieldTypeDataContract), ((RequestAmendmentDetailGenerated)amendDet).TargetFieldName.ToString());
					}

					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetContractDocument = ((RequestAmendmentDetailGenerated)amendDet).TargetContractDocument;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetWarrantyDocument = ((RequestAmendmentDetailGenerated)amendDet).TargetWarrantyDocument;

					// When a detail adds a new contract document and has no target, the new
					// document's unique identifier becomes the target. This way the notice detail
					// names a document in both the replace and the add case. An existing target is
					// not overwritten here.
					if (((RequestAmendmentDetailGenerated)amendDet).NewContractDocument != null && ((RequestAmendmentDetailGenerated)amendDet).TargetContractDocument == null)
					{
						((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetContractDocument = ((UniqueIdentifiedBaseEntity)((RequestAmendmentDetailGenerated)amendDet).NewContractDocument).UniqueIdentifier;
					}

					// Applies the same fallback to warranty documents. The new warranty document's
					// identifier fills TargetWarrantyDocument only when no target is set.
					if (((RequestAmendmentDetailGenerated)amendDet).NewWarrantyDocument != null && ((RequestAmendmentDetailGenerated)amendDet).TargetWarrantyDocument == null)
					{
						((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetWarrantyDocument = ((UniqueIdentifiedBaseEntity)((RequestAmendmentDetailGenerated)amendDet).NewWarrantyDocument).UniqueIdentifier;
					}


					// Left unset when the entity value is null; otherwise it is converted by name,
					// like the field name above.
					if (((RequestAmendmentDetailGenerated)amendDet).ContractDocumentChangeType != null)
					{
						((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).ContractDocumentChangeType = (ContractDocumentBooleanChangeTypeDataContract)Enum.Parse(typeof(ContractDocumentBooleanChangeTypeDataContract), ((RequestAmendmentDetailGenerated)amendDet).ContractDocumentChangeType.ToString());
					}


					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewPIMId = ((RequestAmendmentDetailGenerated)amendDet).NewPIMId;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewOutlineId = ((RequestAmendmentDetailGenerated)amendDet).NewOutlineId;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewLineId = ((RequestAmendmentDetailGenerated)amendDet).NewLineId;

					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).ChangeType = (AmendmentNoticeDetailChangeTypeDataContract)Enum.Parse(typeof(AmendmentNoticeDetailChangeTypeDataContract), ((RequestAmendmentDetailGenerated)amendDet).ChangeType.ToString());
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).OldValue = ((RequestAmendmentDetailGenerated)amendDet).OldValue;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewValue = ((RequestAmendmentDetailGenerated)amendDet).NewValue;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).QuestionType = ((RequestAmendmentDetailGenerated)amendDet).QuestionType;

					// Converted only when present. A null attestation type leaves the contract
					// property at its default.
					if (((RequestAmendmentDetailGenerated)amendDet).AttestationType != null)
					{
						((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).AttestationType = (AttestationDocumentTypeDataContract)Enum.Parse(typeof(AttestationDocumentTypeDataContract), ((RequestAmendmentDetailGenerated)amendDet).AttestationType.ToString());
					}

					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TargetAttestationDocument = ((RequestAmendmentDetailGenerated)amendDet).TargetAttestationDocument;
					((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).ExtraInfo = ((RequestAmendmentDetailGenerated)amendDet).ExtraInfo;


					// TargetPIMId marks a change to an existing business item. This branch is
					// taken even when NewPIMId is also set.
					if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).TargetPIMId))
					{
						// With no field name, NewValue is replaced by "code - description" from
						// the line values whose non-empty TargetLineId or NewLineId matches the
						// detail's, and the first match wins. For ItemCode "A10" and Description
						// "Desk" the value becomes "A10 - Desk". With neither found it becomes " -
						// ".
						if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == null)
						{
							var itemCode = lines.FirstOrDefault(v => v.Key == "ItemCode" &&
										((!string.IsNullOrEmpty(v.TargetLineId) && v.TargetLineId == ((RequestAmendmentDetailGenerated)amendDet).TargetLineId) ||
										 (!string.IsNullOrEmpty(v.NewLineId) && v.NewLineId == ((RequestAmendmentDetailGenerated)amendDet).NewLineId)));

							var itemDescription = lines.FirstOrDefault(v => v.Key == "Description" &&
										((!string.IsNullOrEmpty(v.TargetLineId) && v.TargetLineId == ((RequestAmendmentDetailGenerated)amendDet).TargetLineId) ||
										 (!string.IsNullOrEmpty(v.NewLineId) && v.NewLineId == ((RequestAmendmentDetailGenerated)amendDet).NewLineId)));

							// A missing line value contributes an empty string rather than null,
							// so the concatenation below still produces the separator.
							var itemCodeValue = itemCode == null ? string.Empty : ((GetByAmendmentIdQueryResultSetGenerated)itemCode).Value;

							var itemDescriptionValue = itemDescription == null ? string.Empty : ((GetByAmendmentIdQueryResultSetGenerated)itemDescription).Value;

							((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewValue = itemCodeValue + " - " + itemDescriptionValue;

							// The question label of the changed item, looked up by request and PIM
							// id, becomes AuxiliaryText. When no label is found, AuxiliaryText is
							// left unset.
							var questionLabel = ((BusinessItemRepositoryGenerated)BusinessItemGenerated.Repository).GetQuestionLabelByRequestAndPimId(((RequestAmendmentGenerated)amendment).ProcedureRequestUniqueIdentifier, ((RequestAmendmentDetailGenerated)amendDet).TargetPIMId);

							if (questionLabel != null)
							{
								((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).AuxiliaryText = ((BusinessItemGenerated)questionLabel).SimpleValue;
							}
						}
						else if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.RequestLine_Description_88)
						{
							// For description changes, OldValue and NewValue hold PIM ids. Each is
							// replaced by the label of that item when the lookup finds one;
							// otherwise the raw id remains in the notice.
							if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).OldValue))
							{
								var oldItem = ((BusinessItemRepositoryGenerated)BusinessItemGenerated.Repository).GetQuestionLabelByRequestAndPimId(((RequestAmendmentGenerated)amendment).ProcedureRequestUniqueIdentifier, ((RequestAmendmentDetailGenerated)amendDet).OldValue);

								if (oldItem != null)
								{
									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).OldValue = ((BusinessItemGenerated)oldItem).SimpleValue;
								}

							}
							// The new side is resolved independently of the old one, so one side
							// can end up as a label while the other stays an id.
							if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).NewValue))
							{
								var newItem = ((BusinessItemRepositoryGenerated)BusinessItemGenerated.Repository).GetQuestionLabelByRequestAndPimId(((RequestAmendmentGenerated)amendment).ProcedureRequestUniqueIdentifier, ((RequestAmendmentDetailGenerated)amendDet).NewValue);

								if (newItem != null)
								{
									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewValue = ((BusinessItemGenerated)newItem).SimpleValue;
								}

							}
						}
					}
					else if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).NewPIMId))
					{
						// A newly added item carries only NewPIMId, and its label becomes
						// AuxiliaryText. OldValue and NewValue keep the values copied above.
						var newPimItem = ((BusinessItemRepositoryGenerated)BusinessItemGenerated.Repository).GetQuestionLabelByRequestAndPimId(((RequestAmendmentGenerated)amendment).ProcedureRequestUniqueIdentifier, ((RequestAmendmentDetailGenerated)amendDet).NewPIMId);

						if (newPimItem != null)
						{
							((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).AuxiliaryText = ((BusinessItemGenerated)newPimItem).SimpleValue;
						}
					}
					else
					{
						// For a lot's estimated contract value, ExtraInfo holds the lot
						// Identifier. The matching lot from the amendment's Lots is shown as
						// "LotNumber - Name", for example "2 - Cleaning services". An empty
						// ExtraInfo or an unmatched identifier leaves AuxiliaryText unset, and the
						// value itself is still reformatted with currency after this branch.
						if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName != null && ((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.RequestLot_EstimatedContractValue_96)
						{

							if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).ExtraInfo))
							{
								var result = ((RequestAmendmentGenerated)amendment).Lots.Find(o => o.Identifier == ((RequestAmendmentDetailGenerated)amendDet).ExtraInfo);
								if (result != null)
								{
									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).AuxiliaryText = string.Format("{0} - {1}", ((LotGenerated)result).LotNumber, ((LotGenerated)result).Name);
								}

							}

						}

						if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName != null)
						{
							// For lot deadline changes, ExtraInfo is a pipe-separated record whose
							// first part must parse as DateTypeEnum, with the second part used as
							// the phase and the third as the key. Two parts suffice when the
							// second is non-empty; otherwise a third is read. A record with too
							// few parts throws IndexOutOfRangeException and ends the dispatch as
							// an error report. Enum.TryParse also accepts numeric text, so "7|2|"
							// passes the check.
							if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.RequestLot_Deadline_150 && !string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).ExtraInfo))
							{
								var data = ((RequestAmendmentDetailGenerated)amendDet).ExtraInfo.Split(new char[] { '|' } );

								if (Enum.TryParse(data[0], out DateTypeEnum _))
								{
									// Builds a translator key rather than display text. The prefix
									// joins the profile catalog name and the request's profile
									// document name, and one of three suffixes follows. For
									// ExtraInfo "T|3|" the key ends "Schedule_T_Phase_3", for
									// "T||K" it ends "ConfiguredDateLabelFor_K", and for "T||" it
									// ends "Schedule_T".
									string name = $"ProcedureProfile_{((ProcedureProfileInstanceGenerated)ppi).CatalogName}_{((ProcedureRequestGenerated)procRequest).ProfileDocUniqueName}_";

									//se tiver IdPhase então é Prazo

									if (!string.IsNullOrEmpty(data[1]))
									{
										name += $"Schedule_{data[0]}_Phase_{data[1]}";
									}
									//se tiver Key então é label configurada
									else if (!string.IsNullOrEmpty(data[2]))
									{
										name += $"ConfiguredDateLabelFor_{data[2]}";
									}
									//se tiver tiver DocNorm só então é "schedule"
									else
									{
										name += $"Schedule_{data[0]}";
									}

									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).TranslatorKey = name;
								}
							}
						}
					}
					if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName != null)
					{
						// Both estimated value fields are parsed as invariant-culture numbers and
						// rewritten with formatNumber in the culture from
						// EntitiesCultureHelper.Current, and then the procedure currency is
						// appended. A value that fails to parse keeps its raw text but still gets
						// the currency suffix, so "abc" becomes "abc EUR".
						if (((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.RequestLine_Estimated_total_value_without_vat_26 ||
							((RequestAmendmentDetailGenerated)amendDet).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.RequestLot_EstimatedContractValue_96)
						{
							// With "N2" and currency EUR, NewValue "1234.5" becomes "1,234.50 EUR"
							// in an English culture. Because the invariant group separator is a
							// comma, "1234,5" parses as 12345 and becomes "12,345.00 EUR". An
							// empty NewValue is left as it is, without a currency.
							if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).NewValue))
							{
								// NewValue and OldValue are both parsed with NumberStyles.Number,
								// which allows thousands separators and signs.
								if (decimal.TryParse(((RequestAmendmentDetailGenerated)amendDet).NewValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out decimal outValue))
								{
									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewValue = outValue.ToString(formatNumber, Fenlalio.CommonLibrary.EntitiesBase.Helpers.EntitiesCultureHelper.Current);
								}
								((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).NewValue += " " + ppiCurrency;
							}

							// The old value goes through the same parse, format and suffix steps
							// on its own, so an empty OldValue stays empty even when NewValue was
							// formatted.
							if (!string.IsNullOrEmpty(((RequestAmendmentDetailGenerated)amendDet).OldValue))
							{
								if (decimal.TryParse(((RequestAmendmentDetailGenerated)amendDet).OldValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out decimal outValue))
								{
									((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).OldValue = outValue.ToString(formatNumber, Fenlalio.CommonLibrary.EntitiesBase.Helpers.EntitiesCultureHelper.Current);
								}
								((NextWay.Services.Community.Contracts.Tendering.Generated.AmendmentNoticeDetailDataContractGenerated)amendDetDataContract).OldValue += " " + ppiCurrency;
							}
						}
					}

					details.Add(amendDetDataContract);
				}



				// These three info objects become the BusinessTransaction context from which every
				// tendering service request below is built, including the award detail calls. The
				// session carries the payload's user, company, culture and language, and the
				// process identifies the amendment by its PPI and unique identifier.
				ApplicationInfo application = new ApplicationInfo() { ClientApplicationDateTime = DateTime.UtcNow, ClientApplicationName = ApplicationNamesEnum.CommunityServices };
				SessionInfo session = new SessionInfo() { ResponsibleUser = userCode, LoggedCompanyCode = companyCode,
					CultureCode = cultureCode, LanguageCode =  languageCode};
				ProcessInfo process = new ProcessInfo() { ProcessCode = ((RequestAmendmentGenerated)amendment).PPI,
					ProcessCodeBuyerSide = ((RequestAmendmentGenerated)amendment).PPI,
                    DocumentIdentifier = ((UniqueIdentifiedBaseEntity)amendment).UniqueIdentifier,
					DocumentType = "NextWay.Entities.Marketplace.Tendering.RequestAmendment" };

				BusinessTransaction context = new BusinessTransaction("PublishAmendment", application, session, process, false);


				// The context is disposed when the block below finishes or throws, after the
				// publish call has used it.
				using (context)
				if(dataID != null)
                {
                    //Publicity amendment
                    if (((ProcedureRequestGenerated)procRequest).IsPublic != null && ((ProcedureRequestGenerated)procRequest).IsPublic.Value)
                    {
                        // The award detail rebuild runs only when all of these hold: the request
                        // is public, the buyer dossier is Published, the procedure profile
                        // instance has the publicity amendment property active, and some detail
                        // switched ProcedureRequest_IsPublic from exactly "false" to exactly
                        // "true". The comparison is case-sensitive, so "False" does not match.
                        if (((BuyerDossierGenerated)buyerDossier).BaseState == BuyerDossierStateEnum.Published && NextWay.ProcurementProcedureProfile.Engine.Entities.ProcedureProfileHelper.IsPublicityAmendmentPropertyActive(ppi))
                        {
                            var requestAmendmentDetailPublicity = ((RequestAmendmentGenerated)amendment).Details.Find(d => ((RequestAmendmentDetailGenerated)d).TargetFieldName == RequestAmendmentDetailFieldTypeEnum.ProcedureRequest_IsPublic && ((RequestAmendmentDetailGenerated)d).OldValue == "false" && ((RequestAmendmentDetailGenerated)d).NewValue == "true");

                            if (requestAmendmentDetailPublicity != null)
                            {
                                // Procurement contracts found for this PPI and the payload's
                                // company go to CreateAwardDetail. That method writes award
                                // details through the tendering service before the amendment
                                // itself is published.
                                var contracts = ((ProcurementContractRepositoryGenerated)ProcurementContractGenerated.Repository).GetProcurementContractByPPIForPublicityAmendment(((UniqueIdentifiedBaseEntity)ppi).UniqueIdentifier, companyCode);

                                CreateAwardDetail(((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier, contracts, context);
                            }
                        }
                    }

					// The amendment message box is located from the updated contract notice's
					// request address. Its messages are then searched for one already sent for
					// this amendment with state Sent. When one is found it is reused and no new
					// supplier message is sent.
					string outboxMessageBoxAddress = NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxAddressByStandardAddress(((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDataContractGenerated)contractNoticeAfterChanges).MessageBoxRequestAddress, MessageTypeEnum.Amendment);
                    Fenlalio.CommonLibrary.Entities.Messages.MessageBox messageBoxMessages = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.GetMessageBoxFromAddress(outboxMessageBoxAddress);
                    
                    var message = ((MessageBoxGenerated)messageBoxMessages).Messages.Find(x => ((MessageGenerated)x).AmendmentUniqueIdentifier == amendmentUniqueIdentifier && ((MessageGenerated)x).isSent && ((MessageGenerated)x).MessageState == MessageStateEnum.Sent);

                    // The message send, the request data deletion and the public message upload
                    // share one TransactionScope. Database work that enlists in the ambient
                    // transaction commits only when Complete is reached. An exception before that
                    // rolls it back and skips the publish call.
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, BaseEntity.DefaultTransactionOptions))
                    {
                        // SendMessageToSuppliers returns the message it built, so message is
                        // non-null after this point and can be cloned for the public copy.
                        if (message == null)
                        {
                            message = SendMessageToSuppliers(buyerDossier, procRequest, amendment, ppi, contractNotice, userCode, companyCode, sendNotificationOnlyToInvitedParties, languageCode, ((OutboxItemGenerated)item).Timestamp);

                        }

                        //Remove the request data so that the amendment file cannot be retrieved
                        ((RequestDataRepositoryGenerated)RequestDataGenerated.Repository).PerformanceDelete(dataID.Value);


                        // The public copy is a clone made with Clone(true), with its message box
                        // link and recipients removed, marked public and with replies disabled.
                        // Only its serialized XML is kept.
                        if (sendPublicMessage)
                        {
                            byte[] xmlMessageBoxFile = null;
                            Message publicMessage = ((MessageGenerated)message).Clone(true);
                            ((MessageGenerated)publicMessage).MessageBoxMessages = null;
                            ((MessageGenerated)publicMessage).Recipients = null;
                            ((MessageGenerated)publicMessage).isPublic = true;
                            ((MessageGenerated)publicMessage).DisableReply = true;
                            // The inner using closes the XmlWriter before ToArray runs, which
                            // flushes the writer's buffered output into the memory stream. Reading
                            // the stream while the writer is still open could return truncated
                            // XML.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (XmlWriter writer = XmlWriter.Create(ms))
                                {
                                    publicMessage.SerializeToXml(writer);
                                }
                                xmlMessageBoxFile = ms.ToArray();
                            }

                            // Stored as a temporary archive file under the request data's unique
                            // identifier and tied to the payload user and company. The returned id
                            // becomes PublicMessageFileId.
                            messageArchiveID = StoreTempFileInArchive(((UniqueIdentifiedBaseEntity)procRequest.Data).UniqueIdentifier, xmlMessageBoxFile, userCode, companyCode);
                        }

                        // Reached only when every step inside succeeded; without it, the scope
                        // rolls back on dispose.
                        ts.Complete();
                    }


                    // The publish request is built from the shared context and gathers the earlier
                    // results: the transformed receipt copy, the archived amendment and
                    // questionnaire ids, the deserialized notice, the converted schedule, the
                    // notice details and the optional public message id.
                    using (TenderingServiceClient sendMessageClient = new TenderingServiceClient())
                    {
                        PublishAmendmentRequestMessage publishAmendmentRequestMessage = new PublishAmendmentRequestMessage(context);

                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).AmendmentDispatchText = ((RequestAmendmentGenerated)amendment).DispatchText;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).ProcedureRequestUniqueIdentifier = ((NextWay.Services.Community.Contracts.Tendering.Generated.ContractNoticeDataContractGenerated)contractNoticeAfterChanges).RequestUniqueIdentifier;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).RequestAmendmentUniqueIdentifier = amendmentUniqueIdentifier;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).Receipt = VortalreceiverServiceAdapter.Transform(receiptWithoutTuples);
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).RequestAmendment = requestAmendmentFileId;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).UpdatedContractNotice = contractNoticeAfterChanges;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).UpdatedContractNoticeSchedule = newOrModifiedDates;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).NewQuestionnaire = newQuestionnaire;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).PublicMessageFileId = messageArchiveID;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).AmendmentDetail = details;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).EffectiveDate = ((RequestAmendmentGenerated)amendment).EffectiveDate;
                        ((PublishAmendmentRequestMessageGenerated)publishAmendmentRequestMessage).stateLabelTranslatorKey = stateLabelTranslatorKey;

                        // A success report is added only when a response comes back with Success
                        // set. A null response or Success false produces the fixed error text, and
                        // a thrown service exception is reported with its full text by the catch
                        // below.
                        var response = sendMessageClient.PublishAmendment(publishAmendmentRequestMessage);

                        if (response != null && ((PublishAmendmentResponseMessageGenerated)response).Success)
                        {
                            AddSuccessToDeliveryReportList(deliveryReports, targetRecipient, Fenlalio.CommonLibrary.Entities.Communications.AcknowledgeTypeEnum.Delivery);
                        }
                        else
                        {
                            AddErrorsToDeliveryReportList(deliveryReports, targetRecipient, "Error publishing amendment(Community)");
                        }
                    }
				}
			}
            catch (Exception ex)
            {
                // ex.ToString includes the exception type, message, stack trace and any inner
                // exceptions, so the delivery report carries the complete failure text.
                AddErrorsToDeliveryReportList(deliveryReports, targetRecipient, ex.ToString());
            }

			return deliveryReports;
		}

		/// <summary>
		/// Builds the amendment receipt for a procedure request. It first resolves the catalog name
		/// from the request's PPI through ProcedureProfileHelper, then hands both to
		/// CreateReceiptHelper.
		/// </summary>
		private FenlalioReceipt CreateReceiptFromProcedure(ProcedureRequest procedureRequest)
        {
            CreateReceiptHelper receiptHelper = new CreateReceiptHelper();
            string catalogName = NextWay.ProcurementProcedureProfile.Engine.Entities.ProcedureProfileHelper.
                GetCatalogName(((ProcedureRequestGenerated)procedureRequest).PPI);
            FenlalioReceipt receipt = receiptHelper.CreateProcedureAmendmentReceipt(procedureRequest, catalogName);
            return receipt;
        }

		/// <summary>
		/// Uploads bytes as a public archive file under the given name and returns the id the
		/// archive assigns; SendItem uses it for the converted questionnaire.
		/// </summary>
		private string StorePublicFileInArchive(string fileName, byte[] documentFileStreamBuffer)
        {
            var archiveClient = new NextWay.Archive.Client.ClientArchive();
            return archiveClient.StorePublicFileFromByteArr(fileName, documentFileStreamBuffer);
		}

		/// <summary>
		/// Serializes the amendment entity to XML with BaseEntityDeserializer and uploads the UTF-8
		/// bytes as a public archive file named after the amendment's unique identifier, returning
		/// the file id. The constructor flag only affects GetPreamble, so GetBytes returns the text
		/// without a byte order mark.
		/// </summary>
		private string SerializeRequestAmendmentAndUploadToArchive(RequestAmendment amendment)
        {
            UTF8Encoding encoding = new UTF8Encoding(true);
            string amendmentXML = BaseEntityDeserializer.SerializeEntity(amendment);
            var amendmentXMLPublicData = encoding.GetBytes(amendmentXML);
            var archiveClient = new NextWay.Archive.Client.ClientArchive();
            
            return archiveClient.StorePublicFileFromByteArr(((UniqueIdentifiedBaseEntity)amendment).UniqueIdentifier, amendmentXMLPublicData);
		}


		/// <summary>
		/// Works like StorePublicFileInArchive but uploads a temporary file tied to the given user
		/// and company codes. SendItem uses it for the serialized public message copy.
		/// </summary>
		private string StoreTempFileInArchive(string fileName, byte[] documentFileStreamBuffer, string usercode, string companyCode)
        {
            var archiveClient = new NextWay.Archive.Client.ClientArchive();
            return archiveClient.StoreTempFileFromByteArr(fileName, documentFileStreamBuffer, usercode, companyCode);
		}



		/// <summary>
		/// Builds the amendment message for suppliers, delivers it, and returns it so SendItem can
		/// archive a public copy. Subject and body come from translated sentences, and an
		/// AditionalInfo XML fragment describes the procedure. The message is either handed to the
		/// dispatcher or sent with a SendMessage business transaction to the invited parties'
		/// announcement boxes.
		/// </summary>
		private Message SendMessageToSuppliers(BuyerDossier buyerDossier, ProcedureRequest procRequest, RequestAmendment reqAmendment, ProcedureProfileInstance ppi, ContractNoticeRef contractNotice,
            string usercode, string companycode, bool sendNotificationOnlyToInvitedParties, string languageCode, DateTime outboxCreateDate)
        {

			#region Subject and message

			//Subject
			string messageSubject = TranslatorManager.GetSentenceValue(NextWay.BLTemplate.Entities.Helpers.BusinessLineSentences.TenderingMessages.RequestAmendmentMessageSubject, SentenceTypeDataContract.DataContent);
			// An empty or missing translation falls back to the built-in default sentence for the
			// subject.
			if (string.IsNullOrEmpty(messageSubject))
			{
				messageSubject = NextWay.BLTemplate.Entities.Helpers.BusinessLineSentences.TenderingMessages.RequestAmendmentMessageSubject_DefaultValue;
			}


			//Message
			string base_messageBody = TranslatorManager.GetSentenceValue(NextWay.BLTemplate.Entities.Helpers.BusinessLineSentences.TenderingMessages.RequestAmendmentMessageBody, SentenceTypeDataContract.DataContent);
			if (string.IsNullOrEmpty(base_messageBody))
			{
				base_messageBody = NextWay.BLTemplate.Entities.Helpers.BusinessLineSentences.TenderingMessages.RequestAmendmentMessageBody_DefaultValue;
			}

			// The body template is filled with the procedure name as {0} and the amendment
			// dispatch text as {1}. A template that uses a higher placeholder index makes
			// string.Format throw FormatException, and braces meant as literal text must be
			// doubled.
			string messageBody = string.Format(base_messageBody, ((ProcedureRequestGenerated)procRequest).Name, ((RequestAmendmentGenerated)reqAmendment).DispatchText);
			#endregion


			// The sender address is the amendment message box derived from the contract notice
			// reference's request address. The box loaded from that address supplies the sender's
			// friendly name.
			string contractNoticeMessageBoxRequestAddress = NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxAddressByStandardAddress(((ContractNoticeRefGenerated)contractNotice).MessageBoxRequestAddress, MessageTypeEnum.Amendment);
			MessageBox messageBoxMessages = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.GetMessageBoxFromAddress(contractNoticeMessageBoxRequestAddress);
			// Filled only in the invited-parties branch. In the dispatcher branch, the message
			// carries this list still empty.
			EntityList<MessageRecipient> recipients = new EntityList<MessageRecipient>();


			// The category key joins code, version and norm with colons; code "C1", version 2 and
			// norm "N" give "C1:2:N".
			var category = DossierHelper.GetCategory(buyerDossier);
			StringBuilder categoryCacheKey = new StringBuilder();
			categoryCacheKey.Append(((CategoryRefDataGenerated)category).Code);
			categoryCacheKey.Append(":");
			categoryCacheKey.Append(((CategoryRefDataGenerated)category).Version);
			categoryCacheKey.Append(":");
			categoryCacheKey.Append(((CategoryRefDataGenerated)category).Norm);


			// AditionalInfo is assembled as XML text by concatenation. Free-text values pass
			// through SecurityElement.Escape, which turns <, >, &, quotes and apostrophes into
			// entities. Identifiers, codes, the market and the dates are inserted as they are.
			StringBuilder additionalInfo = new StringBuilder("<AditionalInfo>");

			additionalInfo.Append(string.Format("<InfoType>{0}</InfoType>", "NewAmendment"));

			additionalInfo.Append(string.Format("<ProcedureRequestUniqueIdentifier>{0}</ProcedureRequestUniqueIdentifier>", ((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier));
			additionalInfo.Append(string.Format("<ProcedureRequestReference>{0}</ProcedureRequestReference>", System.Security.SecurityElement.Escape(((ProcedureRequestGenerated)procRequest).Reference)));
			additionalInfo.Append(string.Format("<ProcedureRequestName>{0}</ProcedureRequestName>", System.Security.SecurityElement.Escape(((ProcedureRequestGenerated)procRequest).Name)));
			additionalInfo.Append(string.Format("<ProcedureRequestDescription>{0}</ProcedureRequestDescription>", System.Security.SecurityElement.Escape(((ProcedureRequestGenerated)procRequest).Description)));
			additionalInfo.Append(string.Format("<BuyerName>{0}</BuyerName>", System.Security.SecurityElement.Escape(((PartyGenerated)((ProcedureRequestGenerated)procRequest).OriginatorParty).Name)));
			additionalInfo.Append(string.Format("<BusinessOperationName>{0}</BusinessOperationName>", System.Security.SecurityElement.Escape(((OperationGenerated)((BuyerDossierGenerated)buyerDossier).Operation).Name)));

			// This date prefers the delivery end date over the reply due date, as the "UTC" element
			// further down does, and is written with the default DateTime text, while that element
			// is formatted in the procedure time zone.
			additionalInfo.Append(string.Format("<DeliveryExecutionDeadlineDate>{0}</DeliveryExecutionDeadlineDate>",
				((ProcedureRequestGenerated)procRequest).DeliveryExecutionEndDate != null ? ((ProcedureRequestGenerated)procRequest).DeliveryExecutionEndDate
					: ((ProcedureRequestGenerated)procRequest).DueDateForReceivingReplies));


			// The amendment date prefers EffectiveDate, which SendItem assigns from the outbox
			// timestamp before calling here, and then DocumentDateTime, each formatted in the
			// procedure's time zone. When both are null, string.Format writes null as empty text,
			// giving an empty element.
			additionalInfo.Append(string.Format("<RequestAmendmentDate>{0}</RequestAmendmentDate>", ((RequestAmendmentGenerated)reqAmendment).EffectiveDate != null ? GetDateTimeOnTimeZone(((RequestAmendmentGenerated)reqAmendment).EffectiveDate.Value, ((ProcedureRequestGenerated)procRequest).TimeZoneCode, languageCode) : (((RequestAmendmentGenerated)reqAmendment).DocumentDateTime != null ? GetDateTimeOnTimeZone(((RequestAmendmentGenerated)reqAmendment).DocumentDateTime.Value, ((ProcedureRequestGenerated)procRequest).TimeZoneCode, languageCode) : null)));

			additionalInfo.Append(string.Format("<CategoryCacheKey>{0}</CategoryCacheKey>", categoryCacheKey));
			additionalInfo.Append(string.Format("<CategoryCode>{0}</CategoryCode>", ((CategoryRefDataGenerated)category).Code));
			// Description.DefaultValue is read directly, so the category returned by DossierHelper
			// must exist and have a description object.
			additionalInfo.Append(string.Format("<CategoryDescription>{0}</CategoryDescription>", System.Security.SecurityElement.Escape(((CategoryRefDataGenerated)category).Description.DefaultValue)));
			additionalInfo.Append(string.Format("<Market>{0}</Market>", ((ProcedureRequestGenerated)procRequest).Market));


			// When neither the delivery end date nor the reply due date is set, this element is
			// written empty.
			additionalInfo.Append(string.Format("<DeliveryExecutionDeadlineDateUTC>{0}</DeliveryExecutionDeadlineDateUTC>", ((ProcedureRequestGenerated)procRequest).DeliveryExecutionEndDate != null ? GetDateTimeOnTimeZone(((ProcedureRequestGenerated)procRequest).DeliveryExecutionEndDate.Value, ((ProcedureRequestGenerated)procRequest).TimeZoneCode, languageCode) : (((ProcedureRequestGenerated)procRequest).DueDateForReceivingReplies != null ? GetDateTimeOnTimeZone(((ProcedureRequestGenerated)procRequest).DueDateForReceivingReplies.Value, ((ProcedureRequestGenerated)procRequest).TimeZoneCode, languageCode) : null)));

			additionalInfo.Append("</AditionalInfo>");
			

			// The message is stamped as a buyer-side amendment in state Delivered and dated with
			// the outbox item's timestamp rather than the current time. AmendmentUniqueIdentifier
			// ties it to the amendment, which is the key SendItem uses when looking for an
			// existing message.
			Message newMessage = new Message();
			((MessageGenerated)newMessage).ObjectReference = ((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier;

			((MessageGenerated)newMessage).SentByCompanyCode = companycode;
			((MessageGenerated)newMessage).SentByUserCode = usercode;
			((MessageGenerated)newMessage).SendOptions = ProcedureProfileHelper.GetProcedureProfileInstanceMessagesSendOptionsByUniqueIdentifier(((BuyerDossierGenerated)buyerDossier).PPI);
			((MessageGenerated)newMessage).Subject = messageSubject;
			((MessageGenerated)newMessage).MessageBody = messageBody;
			((MessageGenerated)newMessage).MessageDate = outboxCreateDate;
			((MessageGenerated)newMessage).From = contractNoticeMessageBoxRequestAddress;
			((MessageGenerated)newMessage).FromFriendlyname = ((MessageBoxGenerated)messageBoxMessages).AddressFriendlyname;
			((MessageGenerated)newMessage).ProcedureReference = ((ProcedureRequestGenerated)procRequest).Reference;
			((MessageGenerated)newMessage).ProcedureUniqueIdentifier = ((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier;
            ((MessageGenerated)newMessage).Market = ((ProcedureRequestGenerated)procRequest).Market;
			((MessageGenerated)newMessage).MessageType = MessageTypeEnum.Amendment;
			((MessageGenerated)newMessage).MessageState = MessageStateEnum.Delivered;
			((MessageGenerated)newMessage).MessageBoxMessages = messageBoxMessages;
            ((MessageGenerated)newMessage).Recipients = recipients;
			((MessageGenerated)newMessage).AditionalInfo = additionalInfo.ToString();
			((MessageGenerated)newMessage).BuyerPPI = ((ProcedureRequestGenerated)procRequest).PPI;
			((MessageGenerated)newMessage).MessageSide = MessageOriginSideEnum.Buyer;
			((MessageGenerated)newMessage).AmendmentUniqueIdentifier = ((UniqueIdentifiedBaseEntity)reqAmendment).UniqueIdentifier;

			// In this mode the dispatcher receives the message with the sender's company and the
			// contract notice's PPI, and the final argument is passed as true.
			if (!sendNotificationOnlyToInvitedParties)
            {
                ClientDispatcher clientDispatcher = new ClientDispatcher();
                clientDispatcher.SendAnnouncementMessageToRelatedPPIs(companycode, ((ContractNoticeRefGenerated)contractNotice).PPI, newMessage, true);
            }
            else
			{
				// Invited parties are read by the request's unique identifier, and each becomes
				// one recipient. The address is built from the upper-cased marketplace company
				// code, the party's PPI, this request, the party's dossier and the fixed box name
				// "Announcements". Friendly name and company code are read back from that address.
				// This companyCode is the recipient's, distinct from the sender's companycode
				// parameter.
				PagedList<NextWay.Entities.Marketplace.Tendering.GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet> invitedParties = ((InvitedPartiesRepositoryGenerated)InvitedPartiesGenerated.Repository).GetNonRemovedInvitedPartiesByRequestUID(((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier);

                foreach (NextWay.Entities.Marketplace.Tendering.GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet invitedEmployment in invitedParties)
                {
                    string invitedPartyMessageBoxAddress = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.BuildMessageBoxAddress(((NextWay.Entities.Marketplace.Tendering.GetNonRemovedInvitedPartiesByRequestUIDQueryResultSetGenerated)invitedEmployment).CompanyMarketplaceCode.ToUpper(), ((NextWay.Entities.Marketplace.Tendering.GetNonRemovedInvitedPartiesByRequestUIDQueryResultSetGenerated)invitedEmployment).PPIUniqueIdentifier, ((UniqueIdentifiedBaseEntity)procRequest).UniqueIdentifier, ((NextWay.Entities.Marketplace.Tendering.GetNonRemovedInvitedPartiesByRequestUIDQueryResultSetGenerated)invitedEmployment).DossierUniqueIdentifier, "Announcements");
                    string friendlyname = NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxFriendlyNameFromMessageBoxAddress(invitedPartyMessageBoxAddress);
                    string companyCode = NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxCompanyCodeFromMessageBoxAddress(invitedPartyMessageBoxAddress);

					MessageRecipient messageRecipient = new MessageRecipient()
					{
						MessageBoxUniqueIdentifier = invitedPartyMessageBoxAddress,
						Friendlyname = friendlyname,
						CompanyCode = companyCode
					};

					recipients.Add(messageRecipient);
                }

				//If there are multiple recipients, the component create the send message functionality

				using BusinessTransaction context = new BusinessTransaction("SendMessage", new ApplicationInfo() { ClientApplicationDateTime = DateTime.UtcNow, ClientApplicationName = ApplicationNamesEnum.CommunityServices },
				new SessionInfo() { ResponsibleUser = usercode, LoggedCompanyCode = companycode },
				new ProcessInfo() { ProcessCode = ppi.UniqueIdentifier, ProcessCodeBuyerSide = ppi.UniqueIdentifier, DocumentType = "NextWay.Entities.Marketplace.Tendering.ProcedureRequest" }, false);

				// The SendMessage transaction runs under its own context carrying the sender's
				// user and company and the instance PPI, with marketplace forwarding on and the
				// catalog name resolved from the request's PPI. With no invited parties it still
				// executes, with an empty recipient list. The transaction and its context are both
				// disposed when this branch ends.
				using (SendMessageBusinessTransaction transaction = new SendMessageBusinessTransaction(context))
				{
					transaction.Input = new SendMessageBusinessTransactionInput();
					transaction.Input.Message = newMessage;
					transaction.Input.SentByCompanyCode = companycode;
					transaction.Input.SentByUserCode = usercode;
					transaction.Input.MarketplaceForwarding = true;
					transaction.Input.CatalogName = ProcedureProfileHelper.GetCatalogName(((ProcedureRequestGenerated)procRequest).PPI);
					transaction.Execute();
				}
			}

			// The same message instance is returned in both modes, and SendItem clones it when a
			// public copy is requested.
			return newMessage;
		}


		/// <summary>
		/// Formats a date through DataFormatServiceBase's long UTC date-time pattern for the given
		/// language and time zone code. A blank code, or one the cache returns null for, falls back
		/// to the "UTC" entry. If that lookup also returns null, reading timeZone.Code throws
		/// NullReferenceException.
		/// </summary>
		private string GetDateTimeOnTimeZone(DateTime p_date, string p_timeZoneCode, string languageCode)
        {
            TimeZoneRefData timeZone = null;
            if (!String.IsNullOrWhiteSpace(p_timeZoneCode))
            {
                timeZone = TimeZoneRefDataCache.Instance.Get(p_timeZoneCode);
            }

            if (timeZone == null)
            {
                timeZone = TimeZoneRefDataCache.Instance.Get("UTC");
            }

            return DataFormatServiceBase.Instance.FormatToLongUTCDateTimePattern(p_date, languageCode, timeZone.Code);
        }


        /// <summary>
        /// Rebuilds award contract details for each supplier contract. It reuses the request's
        /// latest award detail or creates one, replaces each contract's existing award contract
        /// details with a fresh one, and copies the contract's final documents into the community
        /// document service, linked to that new detail. Calls go through several
        /// TenderingServiceClient instances, each disposed after its step.
        /// </summary>
        private void CreateAwardDetail(string requestUniqueIdentifier, EntityList<ProcurementContract> contracts, BusinessTransaction context)
        {
            // Shared across all loop iterations. It starts as the last existing award detail of
            // the request. When none exists, it is set to the award detail created for the first
            // contract, if that creation returns one, so later contracts attach to it instead of
            // creating another.
            AwardDetailDataContract awardDetailDataContract = null;
            using (TenderingServiceClient getClient = new TenderingServiceClient())
            {
                GetAwardDetailByRequestUniqueIdentifierRequestMessage getAwardDetailByRequestUniqueIdentifierRequestMessage = new GetAwardDetailByRequestUniqueIdentifierRequestMessage(context);
                ((GetAwardDetailByRequestUniqueIdentifierRequestMessageGenerated)getAwardDetailByRequestUniqueIdentifierRequestMessage).RequestUniqueIdentifier = requestUniqueIdentifier;
                
				GetAwardDetailByRequestUniqueIdentifierResponseMessage detailResponse = getClient.GetAwardDetailByRequestUniqueIdentifier(getAwardDetailByRequestUniqueIdentifierRequestMessage);

                // Only a response with a non-empty QueryResult and non-empty Items is used. Any
                // other shape leaves the variable null and sends the first contract down the
                // creation path.
                if (detailResponse != null 
                    && ((GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated)detailResponse).QueryResult != null 
                    && ((GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated)detailResponse).QueryResult.Count > 0
                    && ((GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated)detailResponse).QueryResult.Items != null 
                    && ((GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated)detailResponse).QueryResult.Items.Count > 0)
                {
                    //load the last detail (If it was created by other agent to be not overlapp)
                    awardDetailDataContract = ((GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated)detailResponse).QueryResult.Items.Last();
                }


            }

            // Contracts with no supplier company code are skipped entirely, so they get no award
            // contract detail and no copied documents.
            foreach (ProcurementContract contract in contracts.Where(c => !string.IsNullOrEmpty(((ProcurementContractGenerated)c).SupplierCompanyCode)))
            {
                // Collects the ids of the contract's current award contract details under a child
                // BusinessTransaction that creates no log. Those ids are sent for deletion in the
                // same request that creates the replacement detail.
                List<long> AwardContractDetailsToDelete = new List<long>();

                using (BusinessTransaction bsContext = new BusinessTransaction("PublishAmendmentDispatcherAgent", context) { ShouldCreateLog = false })
                using (TenderingServiceClient client = new TenderingServiceClient())
                {
                    GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessage getAwardContractDetailRequestMessage = new GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessage(bsContext);
                    ((GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessageGenerated)getAwardContractDetailRequestMessage).ProcurementContractUniqueIdentifier = ((UniqueIdentifiedBaseEntity)contract).UniqueIdentifier;
                    GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessage response = client.GetAwardContractDetailByProcurementContractUniqueIdentifier(getAwardContractDetailRequestMessage);

                    if (((GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessageGenerated)response).QueryResult != null && ((GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessageGenerated)response).QueryResult.Items != null)
                    {
                        ((GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessageGenerated)response).QueryResult.Items.ForEach(x => AwardContractDetailsToDelete.Add(((AwardContractDetailDataContractGenerated)x).Id));
                    }
                }

                // The create contract takes the supplier, the contract's unique identifier and its
                // transformed state. A null ContractValue becomes 0, and LotName is empty.
                AwardContractDetailCreateDataContract awardContractDetailCreateDataContract = new AwardContractDetailCreateDataContract();
                ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).SupplierCode = ((ProcurementContractGenerated)contract).SupplierCompanyCode;
                ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).ContractValue = ((ProcurementContractGenerated)contract).ContractValue != null ? ((ProcurementContractGenerated)contract).ContractValue.Value : 0;
                ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).LotName = string.Empty;
                ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).ContractUniqueIdentifier = ((UniqueIdentifiedBaseEntity)contract).UniqueIdentifier;
                ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).ContractBaseState = CommonServiceAdapter.Transform(((ProcurementContractGenerated)contract).BaseState);


                // Stays 0 when the service returns no created entity, and then the document copy
                // below is skipped for this contract.
                long awardContractDetailId = 0;
                using (TenderingServiceClient client = new TenderingServiceClient())
                {

                    // With an award detail known, the new contract detail is linked to it by id,
                    // and a single CUDAwardContractDetail request carries both the creation and
                    // the deletions. The id of the first created entity becomes
                    // awardContractDetailId.
                    if (awardDetailDataContract != null)
                    {
                        ((AwardContractDetailCreateDataContractGenerated)awardContractDetailCreateDataContract).AwardDetailAwardContractDetailId = ((AwardDetailDataContractGenerated)awardDetailDataContract).Id;

                        CUDAwardContractDetailRequestMessage cudAwardContractDetailRequestMessage = new CUDAwardContractDetailRequestMessage(context);
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToCreate = new CustomListDataContract<AwardContractDetailCreateDataContract>();
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToCreate.Items = new CustomList<AwardContractDetailCreateDataContract>();
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToCreate.Items.Add(awardContractDetailCreateDataContract);
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToDelete = new CustomListDataContract<long>();
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToDelete.Items = new CustomList<long>();
                        ((CUDAwardContractDetailRequestMessageGenerated)cudAwardContractDetailRequestMessage).EntitiesToDelete.Items.AddRange(AwardContractDetailsToDelete);

                        CUDAwardContractDetailResponseMessage createResponse = client.CUDAwardContractDetail(cudAwardContractDetailRequestMessage);

                        if (createResponse != null && createResponse.CreatedEntities != null && createResponse.CreatedEntities.Items != null && createResponse.CreatedEntities.Items[0] != null)
                        {
                            awardContractDetailId = ((AwardContractDetailDataContractGenerated)createResponse.CreatedEntities.Items[0]).Id;
                        }
                    }
                    else
                    {
                        // Without an award detail, a new one is created for the request with an
                        // award total of 0, nesting the contract detail and the deletions through
                        // InstanceAwardContractDetailEntities. The new contract detail's id is
                        // read from the first ExistingEntities entry of the created award detail's
                        // contract detail list.
                        AwardDetailCreateDataContract awardDetailCreateDataContract = new AwardDetailCreateDataContract();
                        ((AwardDetailCreateDataContractGenerated)awardDetailCreateDataContract).RequestUniqueIdentifier = requestUniqueIdentifier;
                        ((AwardDetailCreateDataContractGenerated)awardDetailCreateDataContract).AwardTotalPrice = 0;
                        ((AwardDetailCreateDataContractGenerated)awardDetailCreateDataContract).AwardContractDetail = new AwardContractDetailCUDListDataContract();

                        InstanceAwardContractDetailEntities(ref awardDetailCreateDataContract, awardContractDetailCreateDataContract, AwardContractDetailsToDelete);

                        CUDAwardDetailRequestMessage createAwardDetailRequest = new CUDAwardDetailRequestMessage(context);
                        ((CUDAwardDetailRequestMessageGenerated)createAwardDetailRequest).EntitiesToCreate = new CustomListDataContract<AwardDetailCreateDataContract>();
                        ((CUDAwardDetailRequestMessageGenerated)createAwardDetailRequest).EntitiesToCreate.Items = new CustomList<AwardDetailCreateDataContract>();
                        ((CUDAwardDetailRequestMessageGenerated)createAwardDetailRequest).EntitiesToCreate.Items.Add(awardDetailCreateDataContract);

                        CUDAwardDetailResponseMessage createAwardDetailResponse = client.CUDAwardDetail(createAwardDetailRequest);

                        if (createAwardDetailResponse != null && createAwardDetailResponse.CreatedEntities != null && createAwardDetailResponse.CreatedEntities.Items != null && createAwardDetailResponse.CreatedEntities.Items[0] != null
                            && ((AwardDetailDataContractGenerated)createAwardDetailResponse.CreatedEntities.Items[0]).AwardContractDetail != null
                            && ((CUDListDataContract<AwardContractDetailCreateDataContract, AwardContractDetailUpdateDataContract>)((AwardDetailDataContractGenerated)createAwardDetailResponse.CreatedEntities.Items[0]).AwardContractDetail).ExistingEntities != null
                            && ((CUDListDataContract<AwardContractDetailCreateDataContract, AwardContractDetailUpdateDataContract>)((AwardDetailDataContractGenerated)createAwardDetailResponse.CreatedEntities.Items[0]).AwardContractDetail).ExistingEntities.Items != null
                            && ((CUDListDataContract<AwardContractDetailCreateDataContract, AwardContractDetailUpdateDataContract>)((AwardDetailDataContractGenerated)createAwardDetailResponse.CreatedEntities.Items[0]).AwardContractDetail).ExistingEntities.Items[0] != null)
                        {

                            // The created award detail is kept so that later contracts take the
                            // linking path above instead of creating a second award detail for the
                            // same request.
                            if (awardDetailDataContract == null)
                            {
                                //load the last detail (If it was created by other agent to be not overlapp)
                                awardDetailDataContract = createAwardDetailResponse.CreatedEntities.Items[0];
                            }

                            awardContractDetailId = ((AwardContractDetailUpdateDataContractGenerated)((CUDListDataContract<AwardContractDetailCreateDataContract, AwardContractDetailUpdateDataContract>)((AwardDetailDataContractGenerated)createAwardDetailResponse.CreatedEntities.Items[0]).AwardContractDetail).ExistingEntities.Items[0]).Id;
                        }
                    }
                }


                // Document copying needs the new contract detail's id, so it only happens when
                // that id was obtained.
                if (awardContractDetailId > 0)
                {
                    CustomList<long> attachmentDocumentIds = new CustomList<long>();

                    using (var archive = new ArchiveServiceClient())
                    {
                        // The community documents endpoint comes from the
                        // CommunityDocumentsEndpointURL app setting. The same address is passed as
                        // an absolute URI to each archive copy call below.
                        var endPointAddress = new EndpointAddress(System.Configuration.ConfigurationManager.AppSettings["CommunityDocumentsEndpointURL"]);

                        using (var documentServiceClient = new DocumentsServiceClient(endPointAddress))
                        {
                            // Each final document is cloned as a new entity with its parents
                            // cleared, transformed into a create contract and sent in its own CUD
                            // request. Its state is set to Loaded only when the archive already
                            // has the file under the original FileId and KeyLocation.
                            foreach (Document document in ((ProcurementContractGenerated)contract).FinalDocuments)
                            {
                                CUDDocumentRequestMessage cudDocumentRequestMessage = new CUDDocumentRequestMessage(context);
                                ((CUDDocumentRequestMessageGenerated)cudDocumentRequestMessage).EntitiesToCreate = new CustomListDataContract<DocumentCreateDataContract>();

                                var documentDataContract = DocumentsServiceAdapter.Transform(((DocumentGenerated)document).Clone(new EntityCloneConfiguration() { CleanParents = true, MarkAsNew = true }));

                                if (archive.FileExists(((DocumentGenerated)document).FileId, ((DocumentGenerated)document).KeyLocation))
                                {
                                    ((DocumentDataContractGenerated)documentDataContract).State = DocumentStateDataContract.Loaded;
                                }

                                var documentDataContractCreate = DocumentsServiceContractsAdapter.TransformToCreateAttributeGroup(documentDataContract);


                                ((CUDDocumentRequestMessageGenerated)cudDocumentRequestMessage).EntitiesToCreate.Add(documentDataContractCreate);

                                CUDDocumentResponseMessage cudDocumentResponseMessage = documentServiceClient.CUDDocument(cudDocumentRequestMessage);

                                if (cudDocumentResponseMessage != null
                                    && ((CUDDocumentResponseMessageGenerated)cudDocumentResponseMessage).CreatedEntities != null
                                    && ((CUDDocumentResponseMessageGenerated)cudDocumentResponseMessage).CreatedEntities.Items.Count > 0)
                                {
                                    // For each created document, its id is kept for linking. The
                                    // archive then copies the file to the "Public" location using
                                    // the created document's file ids with the original
                                    // KeyLocation, and tempPhysicalPath starts null and is passed
                                    // by reference.
                                    attachmentDocumentIds.Add(((DocumentDataContractGenerated)cudDocumentResponseMessage.CreatedEntities.Items[0]).Id);

                                    string tempPhysicalPath = null;
                                    archive.CopyToLocation(ref tempPhysicalPath, ((FileDataContractGenerated)((DocumentDataContractGenerated)cudDocumentResponseMessage.CreatedEntities.Items[0]).File).Id, ((DocumentDataContractGenerated)cudDocumentResponseMessage.CreatedEntities.Items[0]).FileId, ((DocumentDataContractGenerated)documentDataContract).KeyLocation, "Public", endPointAddress.Uri.AbsoluteUri, true);

                                }

                            }

                            // All created document ids are linked to the new award contract detail
                            // in one SaveAwardContentDetailDocuments call. When no document was
                            // created, the call is skipped.
                            if (attachmentDocumentIds.Any())
                            {
                                SaveAwardContentDetailDocumentsRequestMessage saveAwardContentDetailDocumentsRequestMessage = new SaveAwardContentDetailDocumentsRequestMessage(context);
                                ((SaveAwardContentDetailDocumentsRequestMessageGenerated)saveAwardContentDetailDocumentsRequestMessage).AwardContractDetailId = awardContractDetailId;
                                ((SaveAwardContentDetailDocumentsRequestMessageGenerated)saveAwardContentDetailDocumentsRequestMessage).DocumentsList = new CustomListDataContract<long>();
                                ((SaveAwardContentDetailDocumentsRequestMessageGenerated)saveAwardContentDetailDocumentsRequestMessage).DocumentsList.AddRange(attachmentDocumentIds);
                                using (TenderingServiceClient client = new TenderingServiceClient())
                                {
                                    client.SaveAwardContentDetailDocuments(saveAwardContentDetailDocumentsRequestMessage);
                                }
                            }

                        }
                    }
                }

            }

        }

        /// <summary>
        /// Adds one award contract detail creation, and any deletions, to the nested lists of a new
        /// award detail. Each list and its Items are created only when null, so entries already
        /// present are kept. The method does not reassign awardDetail, so the ref parameter only
        /// passes the same object along.
        /// </summary>
        private static void InstanceAwardContractDetailEntities(ref AwardDetailCreateDataContract awardDetail, AwardContractDetailCreateDataContract awardContractDetailCreateDataContract, List<long> AwardContractDetailsToDelete)
        {

            if (((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.NewEntities == null)
            {
                ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.NewEntities = new CustomListDataContract<AwardContractDetailCreateDataContract>();
            }

            if (((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.DeletedEntities == null)
            {
                ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.DeletedEntities = new CustomListDataContract<long>();
            }


            if (((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.NewEntities.Items == null)
            {
                ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.NewEntities.Items = new CustomList<AwardContractDetailCreateDataContract>();
            }


            if (((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.DeletedEntities.Items == null)
            {
                ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.DeletedEntities.Items = new CustomList<long>();
            }

            ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.NewEntities.Items.Add(awardContractDetailCreateDataContract);

            // Deletions are appended only when there are any; otherwise DeletedEntities.Items is
            // left empty but non-null.
            if (AwardContractDetailsToDelete.Count > 0)
            {
                ((AwardDetailCreateDataContractGenerated)awardDetail).AwardContractDetail.DeletedEntities.Items.AddRange(AwardContractDetailsToDelete);
            }
        }
    }
}
