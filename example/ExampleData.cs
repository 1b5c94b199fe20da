/*
 * Builds one procedure and its amendment as linked records, persists them, and writes the ids it
 * gets back into the PublishAmendment outbox XML it is given. Fill reads the amendment's unique
 * identifier and the company code from that XML. It makes every other identifier from the
 * amendment's, and the records refer to each other only through those strings and a few object
 * links. Fill changes the XmlDocument in place, so a caller must read the XML only after Fill
 * returns. Persist stores an entity and returns the same instance, so each record can be built,
 * stored and kept in one expression.
 */
namespace PublishAmendmentExample
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Common;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using Fenlalio.CommonLibrary.Entities.Messages;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;
	using Fenlalio.ReferenceData.Entities.Core;
	using NextWay.Archive.Client;
	using NextWay.Entities.Marketplace.Operations;
	using NextWay.Entities.Marketplace.ProcedureProfile;
	using NextWay.Entities.Marketplace.References;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Entities.Marketplace.TenderingSupport;
	using NextWay.Services.Community.Contracts.Tendering;

	/// <summary>
	/// Fills the stand-in store with one procedure and its amendment, as the program's entities would be.
	/// </summary>
	public static class ExampleData
	{
		/// <summary>
		/// Stores the procedure of the amendment that the outbox XML names, its identifiers made from the
		/// amendment's, and writes into the XML the ids that the store and the archive gave.
		/// </summary>
		public static RequestAmendment Fill(XmlDocument outbox)
		{
			// The XmlNode indexer returns null for a missing child element, so a root not named
			// PublishAmendment, or a missing amendmentUniqueIdentifier or companycode element,
			// makes the next lines throw NullReferenceException.
			XmlElement root = outbox["PublishAmendment"];
			string key = root["amendmentUniqueIdentifier"].InnerText;
			string companyCode = root["companycode"].InnerText;
			// Each id is the key plus a suffix: key "AM-1" gives "AM-1-REQ", "AM-1-PPI" and
			// "AM-1-DOS".
			string requestUid = key + "-REQ", ppiUid = key + "-PPI", dossierUid = key + "-DOS";
			// Continuing that example with company code "C1", the address is
			// "C1/AM-1-PPI/AM-1-REQ/AM-1-DOS/Requests". The contract notice reference and the
			// amendment message box below are both built from it.
			string requestBoxAddress = $"{companyCode}/{ppiUid}/{requestUid}/{dossierUid}/Requests";
			// The same archive instance stores both files, the serialised contract notice and the
			// contract document.
			ClientArchive archive = new ClientArchive();

			// ppiUid is carried in the PPI field of the dossier, the request, the amendment, the
			// notice reference and both contracts, so they all share this one profile instance.
			Persist(new ProcedureProfileInstance() { UniqueIdentifier = ppiUid, CatalogName = "Works", IsPublicityAmendmentActive = true });
			// The dossier's uid is the one the procedure request names in
			// BuyerDossierUniqueIdentifier.
			Persist(new BuyerDossier()
			{
				UniqueIdentifier = dossierUid, PPI = ppiUid, BaseState = BuyerDossierStateEnum.Published, Operation = new Operation() { Name = "Schools 2027" },
				Category = new CategoryRefData() { Code = "45214200", Version = "2008", Norm = "CPV", Description = new LocalizedText() { DefaultValue = "School buildings" } }
			});

			// The division list is set here because the next line adds to it.
			RequestData data = Persist(new RequestData() { UniqueIdentifier = key + "-DATA", DataSheetDivisions = new EntityList<DataSheetDivision>() });
			// Items = { ... } is a collection initializer, so it adds to the division's existing
			// Items list instead of replacing it, and that list must already exist.
			data.DataSheetDivisions.Add(new DataSheetDivision() { Name = "Technical", Items = { "Years of experience", "Team size" } });
			// The id is read only after Persist has run on data. Its text replaces the dataId
			// element's content.
			root["dataId"].InnerText = data.Id.ToString();

			// The request holds the RequestData object itself in Data, and links to the profile
			// instance and the dossier by their uid strings.
			ProcedureRequest request = Persist(new ProcedureRequest()
			{
				UniqueIdentifier = requestUid, PPI = ppiUid, BuyerDossierUniqueIdentifier = dossierUid, Data = data,
				Name = "Roof & windows of <North> school", Reference = "PR-2026/42", Description = "Repair works", Market = "PT",
				ProfileDocUniqueName = "OpenProcedure", ProcedureCurrencyCode = "EUR", TotalsDecimalPlaces = 3, IsPublic = true, TimeZoneCode = "Europe/Lisbon",
				DueDateForReceivingReplies = new DateTime(2027, 1, 15, 17, 0, 0), DeliveryExecutionEndDate = new DateTime(2027, 7, 31, 12, 0, 0),
				OriginatorParty = new Party() { Name = "City Hall" }
			});

			// The amendment's uid is the key itself, and it links its request both by uid and by
			// object. Its details point at the rows stored below. PIM-1 and PIM-3 have
			// BusinessItem rows, and so has PIM-OLD, the second detail's OldValue; PIM-2 has none.
			// Line L1 has the line values. "Submission", the first part of the deadline detail's
			// ExtraInfo, is the type of the first schedule date.
			RequestAmendment amendment = Persist(new RequestAmendment()
			{
				UniqueIdentifier = key, ProcedureRequestUniqueIdentifier = requestUid, ProcedureRequest = request, PPI = ppiUid, DispatchText = "Deadline extended",
				Lots = { new Lot() { Identifier = "LOT-1", LotNumber = "1", Name = "Roof" }, new Lot() { Identifier = "LOT-2", LotNumber = "2", Name = "Windows" } },
				Details =
				{
					new RequestAmendmentDetail() { TargetPIMId = "PIM-1", TargetLineId = "L1", ChangeType = RequestAmendmentDetailChangeTypeEnum.Modified },
					new RequestAmendmentDetail() { TargetPIMId = "PIM-2", TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLine_Description_88, OldValue = "PIM-OLD", NewValue = "PIM-NEW" },
					new RequestAmendmentDetail() { NewPIMId = "PIM-3", NewLineId = "L3", ChangeType = RequestAmendmentDetailChangeTypeEnum.Added },
					new RequestAmendmentDetail() { TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLot_EstimatedContractValue_96, ExtraInfo = "LOT-2", OldValue = "-5", NewValue = "1,234.5" },
					new RequestAmendmentDetail() { TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLot_Deadline_150, ExtraInfo = "Submission|PH1|" },
					new RequestAmendmentDetail() { TargetPIMId = "PIM-1", TargetLineId = "L1", TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLine_Estimated_total_value_without_vat_26, OldValue = "1000", NewValue = "n/a" },
					new RequestAmendmentDetail() { TargetFieldName = RequestAmendmentDetailFieldTypeEnum.ProcedureRequest_IsPublic, OldValue = "false", NewValue = "true" }
				}
			});

			// amendment.Id is read after the amendment has been persisted. Both values belong to
			// line L1, the TargetLineId of the first and sixth details.
			Persist(new BusinessItemLineValue() { AmendmentId = amendment.Id, TargetLineId = "L1", Key = "ItemCode", Value = "45261000" });
			Persist(new BusinessItemLineValue() { AmendmentId = amendment.Id, TargetLineId = "L1", Key = "Description", Value = "Roof works" });
			// All three items are stored under requestUid and looked up by PIM id.
			Persist(new BusinessItem() { RequestUniqueIdentifier = requestUid, PimId = "PIM-1", SimpleValue = "Roof item" });
			Persist(new BusinessItem() { RequestUniqueIdentifier = requestUid, PimId = "PIM-OLD", SimpleValue = "Old label" });
			Persist(new BusinessItem() { RequestUniqueIdentifier = requestUid, PimId = "PIM-3", SimpleValue = "Window frames" });

			// The reference's uid comes from the XML's contractNoticeUniqueIdentifier element, and
			// Program looks the reference up by that uid to find requestBoxAddress again.
			Persist(new ContractNoticeRef() { UniqueIdentifier = root["contractNoticeUniqueIdentifier"].InnerText, PPI = ppiUid, MessageBoxRequestAddress = requestBoxAddress });
			// The amendment box address is derived from requestBoxAddress with
			// MessageTypeEnum.Amendment. Program derives it the same way to read the box's
			// messages.
			Persist(new MessageBox() { Address = NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxAddressByStandardAddress(requestBoxAddress, MessageTypeEnum.Amendment), AddressFriendlyname = "City Hall procurement" });
			// The notice itself is not persisted. It exists only as the serialised file stored in
			// the archive below.
			ContractNoticeDataContract notice = new ContractNoticeDataContract()
			{
				RequestUniqueIdentifier = requestUid, MessageBoxRequestAddress = requestBoxAddress,
				Schedule = new CUDListDataContract<ContractNoticeDateDataContract, ContractNoticeDateUpdateDataContract>() { ExistingEntities = new CustomListDataContract<ContractNoticeDateUpdateDataContract>() }
			};
			// Both dates belong to schedule 7 and are ordered 1 and 2. Only this first one carries
			// VersionNumber and InternalUID.
			notice.Schedule.ExistingEntities.Add(new ContractNoticeDateUpdateDataContract() { Id = 1, ContractNoticeScheduleId = 7, Label = "Submission", Order = 1, Type = "Submission", SelectedDateTime = new DateTime(2027, 1, 15), VersionNumber = 2, InternalUID = "d1" });
			// The Opening date is the one that carries an OpeningEnvelopeIndex, here 1.
			notice.Schedule.ExistingEntities.Add(new ContractNoticeDateUpdateDataContract() { Id = 2, ContractNoticeScheduleId = 7, Label = "Opening", Order = 2, Type = "Opening", OpeningEnvelopeIndex = 1, SelectedDateTime = new DateTime(2027, 1, 16) });
			using (StringWriter xml = new StringWriter())
			{
				// The whole notice, with its two schedule dates, is serialised to text.
				new XmlSerializer(typeof(ContractNoticeDataContract)).Serialize(xml, notice);
				// The text is encoded as UTF-8 bytes and stored as a public file. The id the
				// archive returns replaces contractNoticeFileId's content.
				root["contractNoticeFileId"].InnerText = archive.StorePublicFileFromByteArr("contract-notice.xml", System.Text.Encoding.UTF8.GetBytes(xml.ToString()));
			}

			// Each invited party has its own PPI and dossier uid derived from the key. The second
			// one is marked IsRemoved.
			Persist(new InvitedParties() { RequestUniqueIdentifier = requestUid, CompanyMarketplaceCode = "builder", PPIUniqueIdentifier = key + "-PPI-B", DossierUniqueIdentifier = key + "-DOS-B" });
			Persist(new InvitedParties() { RequestUniqueIdentifier = requestUid, CompanyMarketplaceCode = "glazier", PPIUniqueIdentifier = key + "-PPI-G", DossierUniqueIdentifier = key + "-DOS-G", IsRemoved = true });

			// Both contracts share the PPI and the buyer company code. C1 has no supplier, value,
			// state or documents set.
			Persist(new ProcurementContract() { UniqueIdentifier = key + "-C1", PPI = ppiUid, BuyerCompanyCode = companyCode });
			// The document's four-byte content is stored as a public file. KeyLocation is set to
			// the public location to match.
			Document document = new Document() { UniqueIdentifier = key + "-DOC", Name = "contract.pdf", KeyLocation = ClientArchive.PublicLocation, FileId = archive.StorePublicFileFromByteArr("contract.pdf", new byte[] { 37, 80, 68, 70 }) };
			// FinalDocuments = { document } adds to the contract's existing list.
			Persist(new ProcurementContract() { UniqueIdentifier = key + "-C2", PPI = ppiUid, BuyerCompanyCode = companyCode, SupplierCompanyCode = "BUILDER", ContractValue = 150000m, BaseState = ProcurementContractStateEnum.Signed, FinalDocuments = { document } });
			// Main does not use the returned amendment.
			return amendment;
		}

		/// <summary>
		/// The constraint lets any BaseEntity be passed. Returning the same reference keeps the
		/// caller's typed variable.
		/// </summary>
		private static T Persist<T>(T entity) where T : BaseEntity
		{
			entity.Persist();
			return entity;
		}
	}
}
