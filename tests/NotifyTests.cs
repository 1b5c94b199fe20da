/*
 * Checks the buyer message created when an amendment is dispatched: where it is stored, who
 * receives it, its texts, its additional info and what a repeat dispatch does. Every test reads
 * the message from the amendment box whose address is built from the buyer code and the key. With
 * the invited-parties flag off, the message is announced to the PPI and has no recipients. With
 * the flag on, nothing is announced and each recipient gets a copy in its announcements box.
 */
namespace AgentTests
{
	using System.Linq;
	using System.Xml;
	using Fenlalio.CommonLibrary.Entities.Messages;
	using Fenlalio.Translator.Services.Contracts.Core;
	using NextWay.BLTemplate.Entities.Helpers;
	using NextWay.Communication.Dispatcher.Client;
	using NextWay.Entities.Marketplace.Tendering;
	using Xunit;
	using Boxes = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper;

	public class NotifyTests
	{
		/// <summary>
		/// For key NOT-1 the address is CITYHALL/NOT-1-PPI/NOT-1-REQ/NOT-1-DOS/Amendment, the key
		/// taking the -PPI, -REQ and -DOS suffixes in turn.
		/// </summary>
		private static MessageBox AmendmentBox(string key) => Boxes.GetMessageBoxFromAddress($"CITYHALL/{key}-PPI/{key}-REQ/{key}-DOS/Amendment");

		[Fact]
		public void WithoutTheInvitedPartiesFlagTheMessageIsAnnouncedToTheRelatedPPIs()
		{
			// The callback edits the prepared XML element before sending, here setting the
			// invited-parties flag to false.
			var (item, _) = Dispatch.Prepare("NOT-1", e => e["sendNotificationOnlyToInvitedParties"].InnerText = "false");

			Assert.True(Dispatch.Send(item).Single().Success);

			Message message = Assert.Single(AmendmentBox("NOT-1").Messages);
			Assert.Equal("NOT-1-PPI", ClientDispatcher.Announcements.Single(a => a.Value == message).Key);
			Assert.Equal(("NOT-1", MessageTypeEnum.Amendment, MessageOriginSideEnum.Buyer, MessageStateEnum.Sent, true), (message.AmendmentUniqueIdentifier, message.MessageType, message.MessageSide, message.MessageState, message.isSent));
			Assert.Equal(("CITYHALL/NOT-1-PPI/NOT-1-REQ/NOT-1-DOS/Amendment", "City Hall procurement"), (message.From, message.FromFriendlyname));
			// With no translated sentence registered, the subject falls back to the sentence's
			// default value.
			Assert.Equal(BusinessLineSentences.TenderingMessages.RequestAmendmentMessageSubject_DefaultValue, message.Subject);
			Assert.Equal("The procedure Roof & windows of <North> school was amended: Deadline extended", message.MessageBody);
			Assert.Empty(message.Recipients);
		}

		[Fact]
		public void WithTheInvitedPartiesFlagEachPartyNotRemovedGetsACopyInItsAnnouncementsBox()
		{
			// The translated subject is registered before sending and cleared in finally, because
			// Sentences is shared and would otherwise change the subject seen by later tests, such
			// as the default-value check.
			TranslatorManager.Sentences[BusinessLineSentences.TenderingMessages.RequestAmendmentMessageSubject] = "Amendment published";
			var (item, _) = Dispatch.Prepare("NOT-2");
			try
			{
				Assert.True(Dispatch.Send(item).Single().Success);
			}
			finally
			{
				TranslatorManager.Sentences.Clear();
			}

			Message message = Assert.Single(AmendmentBox("NOT-2").Messages);
			Assert.DoesNotContain(ClientDispatcher.Announcements, a => a.Value == message);
			Assert.Equal("Amendment published", message.Subject);
			MessageRecipient recipient = Assert.Single(message.Recipients);
			// The recipient box address uses the supplier code and the key's PPI and dossier
			// identifiers with a -B suffix, and ends in Announcements.
			Assert.Equal(("BUILDER/NOT-2-PPI-B/NOT-2-REQ/NOT-2-DOS-B/Announcements", "BUILDER", "BUILDER"), (recipient.MessageBoxUniqueIdentifier, recipient.Friendlyname, recipient.CompanyCode));
			Assert.Equal("NOT-2", Assert.Single(Boxes.GetMessageBoxFromAddress(recipient.MessageBoxUniqueIdentifier).Messages).AmendmentUniqueIdentifier);
		}

		[Fact]
		public void ASecondDispatchFindsTheSentMessageAndSendsNothingAgain()
		{
			var (item, _) = Dispatch.Prepare("NOT-3");

			Assert.True(Dispatch.Send(item).Single().Success);
			Assert.Null(RequestDataGenerated.Repository.GetByUniqueIdentifier("NOT-3-DATA"));
			Assert.True(Dispatch.Send(item).Single().Success);

			// Both the amendment box and the recipient box still hold a single message after two
			// sends, so the repeat found the earlier message and did not create or deliver
			// another.
			Message message = Assert.Single(AmendmentBox("NOT-3").Messages);
			Assert.Single(Boxes.GetMessageBoxFromAddress(message.Recipients.Single().MessageBoxUniqueIdentifier).Messages);
		}

		[Fact]
		public void TheAdditionalInfoEscapesNamesAndGivesTheDeadlineAndDatesInUTCWhenTheTimeZoneIsBlank()
		{
			var (item, amendment) = Dispatch.Prepare("NOT-4");
			ProcedureRequestGenerated request = amendment.ProcedureRequest;
			// A blank time zone code is set here, so the UTC deadline and the amendment date
			// asserted below are expected in UTC.
			request.TimeZoneCode = " ";

			Assert.True(Dispatch.Send(item).Single().Success);

			// The additional info is an XML string; that it parses and reads back the name with &
			// and angle brackets shows those characters were escaped.
			XmlElement info = new XmlDocument() { InnerXml = Assert.Single(AmendmentBox("NOT-4").Messages).AditionalInfo }.DocumentElement;
			Assert.Equal(("Roof & windows of <North> school", "City Hall", "Schools 2027"), (info["ProcedureRequestName"].InnerText, info["BuyerName"].InnerText, info["BusinessOperationName"].InnerText));
			Assert.Equal(("45214200:2008:CPV", "School buildings"), (info["CategoryCacheKey"].InnerText, info["CategoryDescription"].InnerText));
			// The local deadline is compared with the request date's own ToString, which follows
			// the current culture, while the UTC texts are checked only by their leading part.
			Assert.Equal(request.DeliveryExecutionEndDate.ToString(), info["DeliveryExecutionDeadlineDate"].InnerText);
			Assert.StartsWith("Saturday, July 31, 2027 12:00:00", info["DeliveryExecutionDeadlineDateUTC"].InnerText);
			Assert.StartsWith("Tuesday, December 1, 2026 10:30:00", info["RequestAmendmentDate"].InnerText);
		}
	}
}
