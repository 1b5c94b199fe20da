/*
 * Checks what a dispatch publishes to the community service and what it reports back. One case is
 * a normal amendment and the other is one whose contract notice no longer names its request.
 */
namespace AgentTests
{
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml.Serialization;
	using Fenlalio.Communication.Library.DispatcherAgent;
	using Fenlalio.CommonLibrary.Entities.Communications;
	using NextWay.Archive.Client;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Services.Community.Contracts.Tendering;
	using Xunit;

	public class PublishTests
	{
		[Fact]
		public void PublishesTheAmendmentAndReportsDelivery()
		{
			var (item, amendment) = Dispatch.Prepare("PUB-1");

			// One report comes back for the single prepared recipient, and it must be that same
			// recipient object.
			DeliveryReport report = Assert.Single(Dispatch.Send(item));

			Assert.True(report.Success, report.ErrorText);
			Assert.Equal(AcknowledgeTypeEnum.Delivery, report.AcknowledgeType);
			Assert.Same(item.Recipients.First(), report.Recipient);

			PublishAmendmentRequestMessage published = Dispatch.Published("PUB-1");
			Assert.Equal("PUB-1-REQ", published.ProcedureRequestUniqueIdentifier);
			Assert.Equal("Deadline extended", published.AmendmentDispatchText);
			Assert.Equal("ProcedureState_Amended", published.stateLabelTranslatorKey);
			// The outbox item's timestamp becomes the effective date on both the published message
			// and the stored amendment.
			Assert.Equal(item.Timestamp, published.EffectiveDate);
			Assert.Equal(item.Timestamp, RequestAmendmentGenerated.Repository.GetByUniqueIdentifier("PUB-1").EffectiveDate);

			// The amendment's own receipt has tuples, but the published receipt carries none, only
			// the document identifier and catalog name.
			Assert.NotEmpty(amendment.PublishReceipt.Tuples);
			Assert.Equal("PUB-1-REQ", published.Receipt.DocumentUniqueIdentifier);
			Assert.Equal("Works", published.Receipt.CatalogName);
			Assert.Empty(published.Receipt.Tuples);

			// Dates travel as update contracts inside the updated notice, while the notice
			// schedule list holds plain date contracts with the same field values in the same
			// order, Submission then Opening.
			ContractNoticeDateUpdateDataContract[] sent = published.UpdatedContractNotice.Schedule.ExistingEntities.Items.ToArray();
			ContractNoticeDateDataContract[] dates = published.UpdatedContractNoticeSchedule.Items.ToArray();
			Assert.Equal(2, dates.Length);
			Assert.All(dates, d => Assert.IsNotType<ContractNoticeDateUpdateDataContract>(d));
			Assert.Equal(new[] { "Submission", "Opening" }, dates.Select(d => d.Label));
			Assert.Equal(sent.Select(d => (d.Id, d.ContractNoticeScheduleId, d.Order, d.Type, d.SelectedDateTime, d.OpeningEnvelopeIndex, d.VersionNumber, d.InternalUID)),
				dates.Select(d => (d.Id, d.ContractNoticeScheduleId, d.Order, d.Type, d.SelectedDateTime, d.OpeningEnvelopeIndex, d.VersionNumber, d.InternalUID)));

			// The published RequestAmendment value is an archive file id; that file holds the
			// amendment as XML, which deserializes back with its seven details.
			ArchivedFile archived = ClientArchive.Files[published.RequestAmendment];
			Assert.Equal(("PUB-1", ClientArchive.PublicLocation), (archived.FileName, archived.KeyLocation));
			RequestAmendment readBack = (RequestAmendment)new XmlSerializer(typeof(RequestAmendment)).Deserialize(new MemoryStream(archived.Data));
			Assert.Equal("PUB-1", readBack.UniqueIdentifier);
			Assert.Equal(7, readBack.Details.Count);
		}

		[Fact]
		public void ACommunityRefusalGivesTheGenericErrorReport()
		{
			var (item, _) = Dispatch.Prepare("PUB-2");
			string noticeFileId = new System.Xml.XmlDocument() { InnerXml = item.ContentData }["PublishAmendment"]["contractNoticeFileId"].InnerText;
			ArchivedFile notice = ClientArchive.Files[noticeFileId];
			// Removing the request identifier element from the archived notice makes the community
			// refuse the publish, so the report carries the generic error text and no request
			// identifier is recorded as published.
			notice.Data = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(notice.Data).Replace("<RequestUniqueIdentifier>PUB-2-REQ</RequestUniqueIdentifier>", ""));

			DeliveryReport report = Assert.Single(Dispatch.Send(item));

			Assert.False(report.Success);
			Assert.Equal("Error publishing amendment(Community)", report.ErrorText);
			Assert.Null(Dispatch.Published("PUB-2").ProcedureRequestUniqueIdentifier);
		}
	}
}
