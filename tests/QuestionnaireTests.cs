/*
 * Checks the questionnaire and public message files produced when the questionnaire-changes and
 * public-message flags are set. It also checks that clearing both flags leaves both files out and
 * the questionnaire untouched.
 */
namespace AgentTests
{
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Messages;
	using NextWay.Archive.Client;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Services.Community.Contracts.Tendering;
	using Xunit;

	public class QuestionnaireTests
	{
		[Fact]
		public void WithBothFlagsTheQuestionnaireAndAPublicMessageCopyAreArchivedAndPublished()
		{
			var (item, _) = Dispatch.Prepare("QST-1");

			Assert.True(Dispatch.Send(item).Single().Success);

			PublishAmendmentRequestMessage published = Dispatch.Published("QST-1");
			// The questionnaire is archived publicly under the request data identifier and holds
			// one division whose questions are kept and whose items are emptied.
			ArchivedFile questionnaire = ClientArchive.Files[published.NewQuestionnaire];
			Assert.Equal(("QST-1-DATA", ClientArchive.PublicLocation), (questionnaire.FileName, questionnaire.KeyLocation));
			DataSheetDivision division = Assert.Single((EntityList<DataSheetDivision>)new XmlSerializer(typeof(EntityList<DataSheetDivision>)).Deserialize(new MemoryStream(questionnaire.Data)));
			Assert.Equal(new[] { "Years of experience", "Team size" }, division.Questions);
			Assert.Empty(division.Items);

			// The public message copy goes to a temporary location under the buyer code, with the
			// public and reply-disabled flags set and no recipient or box-message lists in its
			// XML.
			ArchivedFile publicMessage = ClientArchive.Files[published.PublicMessageFileId];
			Assert.Equal("Temp/CITYHALL/mrocha", publicMessage.KeyLocation);
			Message copy = (Message)new XmlSerializer(typeof(Message)).Deserialize(new MemoryStream(publicMessage.Data));
			Assert.Equal(("QST-1", true, true), (copy.AmendmentUniqueIdentifier, copy.isPublic, copy.DisableReply));
			string copyXml = System.Text.Encoding.UTF8.GetString(publicMessage.Data);
			Assert.DoesNotContain("<Recipients", copyXml);
			Assert.DoesNotContain("<MessageBoxMessages", copyXml);
		}

		[Fact]
		public void WithoutTheFlagsNothingIsConvertedOrArchived()
		{
			var (item, amendment) = Dispatch.Prepare("QST-2", e =>
			{
				e["hasChangesInQuestionnaire"].InnerText = "False";
				e["createPublicMessageInContractNotice"].InnerText = "false";
			});

			Assert.True(Dispatch.Send(item).Single().Success);

			PublishAmendmentRequestMessage published = Dispatch.Published("QST-2");
			Assert.Null(published.NewQuestionnaire);
			Assert.Null(published.PublicMessageFileId);
			// The request data division still holds its two items, so no conversion ran when the
			// flags were cleared.
			Assert.Equal(2, amendment.ProcedureRequest.Data.DataSheetDivisions.Single().Items.Count);
		}
	}
}
