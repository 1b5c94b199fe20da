/*
 * Runs one publish-amendment dispatch from start to end. It loads the outbox XML and lets
 * ExampleData.Fill store the records and patch the XML. It then wraps the patched XML in an
 * OutboxItem with one recipient and sends it through PublishAmendmentDispatcherAgent. Last, it
 * prints each delivery report, the last request that TenderingServiceClient kept, and the messages
 * found in the amendment message box.
 */
namespace PublishAmendmentExample
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using Fenlalio.Communication.Library.DispatcherAgent;
	using Fenlalio.Communication.Library.PublishAmendmentDispatcherAgent;
	using Fenlalio.CommonLibrary.Entities.Communications;
	using Fenlalio.CommonLibrary.Entities.Messages;
	using NextWay.Entities.Marketplace.References;
	using NextWay.Services.Community.Contracts;
	using NextWay.Services.Community.Contracts.Tendering;

	/// <summary>
	/// Does the dispatcher host's part for one outbox item: makes the item from the outbox XML, hands it
	/// to the agent, and prints the delivery reports and what the community service received.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			XmlDocument body = new XmlDocument();
			// The first argument, if given, is the XML path; otherwise PublishAmendment.xml beside
			// the executable is used.
			body.Load(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "PublishAmendment.xml"));
			// Fill must run before the next line, since OuterXml takes a string copy of the XML
			// and later changes to the document would not reach the item.
			ExampleData.Fill(body);

			OutboxItem item = new OutboxItem() { ContentData = body.OuterXml, Timestamp = DateTime.UtcNow };
			item.Recipients.Add(new CommunicationAddress() { Address = "community/tendering" });

			// The item's own recipient list is passed along, so one report is expected per
			// recipient.
			foreach (DeliveryReport report in new PublishAmendmentDispatcherAgent().SendItem(item, item.Recipients, false))
			{
				// A successful report prints its AcknowledgeType, a failed one its ErrorText.
				Console.WriteLine($"Delivery report for {report.Recipient.Address}: " + (report.Success ? $"success, {report.AcknowledgeType}" : $"failed, {report.ErrorText}"));
			}

			// PublishedAmendments is a static list that keeps every request sent to
			// PublishAmendment, including ones answered with Success false. The last entry is the
			// most recent send. Null means nothing was sent, and Main stops there.
			PublishAmendmentRequestMessage published = TenderingServiceClient.PublishedAmendments.LastOrDefault();
			if (published == null)
			{
				return;
			}

			Console.WriteLine($"Community received amendment {published.RequestAmendmentUniqueIdentifier} of {published.ProcedureRequestUniqueIdentifier}, effective {published.EffectiveDate:u}:");
			foreach (AmendmentNoticeDetailDataContract detail in published.AmendmentDetail.Items)
			{
				Console.WriteLine($"  detail {detail.TargetFieldName}: '{detail.OldValue}' -> '{detail.NewValue}', auxiliary text '{detail.AuxiliaryText}', translator key '{detail.TranslatorKey}'");
			}

			foreach (ContractNoticeDateDataContract date in published.UpdatedContractNoticeSchedule.Items)
			{
				Console.WriteLine($"  schedule date {date.Id} {date.Label}: {date.SelectedDateTime:u}");
			}

			Console.WriteLine($"  questionnaire file {published.NewQuestionnaire}, public message file {published.PublicMessageFileId}");

			// This reads back the notice reference that Fill stored under the XML's
			// contractNoticeUniqueIdentifier. It then derives the amendment box address exactly as
			// Fill did when it stored that box.
			string requestBox = ContractNoticeRefGenerated.Repository.GetByUniqueIdentifier(body["PublishAmendment"]["contractNoticeUniqueIdentifier"].InnerText).MessageBoxRequestAddress;
			MessageBox amendmentBox = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.GetMessageBoxFromAddress(NextWay.Entities.Marketplace.Helpers.MessageBoxHelper.GetMessageBoxAddressByStandardAddress(requestBox, MessageTypeEnum.Amendment));
			foreach (Message message in amendmentBox.Messages)
			{
				Console.WriteLine($"Message sent from {message.From}: '{message.Subject}', '{message.MessageBody}', to: " + string.Join(", ", message.Recipients.Select(r => r.MessageBoxUniqueIdentifier)));
			}
		}
	}
}
