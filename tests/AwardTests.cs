/*
 * Tests that dispatching an amendment which changes publicity records one award detail and one
 * supplier contract detail with its loaded document. They also check that a second dispatch of the
 * same item keeps the award detail but swaps in a new contract detail. Each test prepares an item
 * under its own key, sends it through Dispatch, then reads the recording service clients filtered
 * by that key, so rows left by other tests are not matched.
 */
namespace AgentTests
{
	using System.Linq;
	using Fenlalio.CommonLibrary.Services.Contracts.Documents;
	using NextWay.Archive.Client;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Services.Community.Contracts;
	using NextWay.Services.Community.Contracts.Tendering;
	using Xunit;

	public class AwardTests
	{
		/// <summary>
		/// Matching on the key plus a dash means "AWD-1" finds "AWD-1-C2" but never a row of a key
		/// such as "AWD-10".
		/// </summary>
		private static AwardContractDetailDataContract[] ContractDetails(string key) => TenderingServiceClient.AwardContractDetails.Where(d => d.ContractUniqueIdentifier.StartsWith(key + "-")).ToArray();

		[Fact]
		public void APublicityAmendmentRecordsTheSuppliersContractWithItsDocumentAndReplacesItOnASecondDispatch()
		{
			var (item, _) = Dispatch.Prepare("AWD-1");

			Assert.True(Dispatch.Send(item).Single().Success);

			AwardDetailDataContract awardDetail = TenderingServiceClient.AwardDetails.Single(d => d.RequestUniqueIdentifier == "AWD-1-REQ");
			AwardContractDetailDataContract contractDetail = Assert.Single(ContractDetails("AWD-1"));
			Assert.Equal((awardDetail.Id, "AWD-1-C2", "BUILDER", 150000m, ProcurementContractStateDataContract.Signed), (contractDetail.AwardDetailAwardContractDetailId, contractDetail.ContractUniqueIdentifier, contractDetail.SupplierCode, contractDetail.ContractValue, contractDetail.ContractBaseState));
			DocumentDataContract document = DocumentsServiceClient.Documents.Single(d => d.Id == Assert.Single(TenderingServiceClient.AwardContractDetailDocuments[contractDetail.Id]));
			Assert.Equal(("contract.pdf", DocumentStateDataContract.Loaded), (document.Name, document.State));
			// The document is reached through the single id listed for the contract detail, and
			// its archived bytes must equal the copy stored under the public community documents
			// address built from its file id.
			Assert.Equal(ClientArchive.Files[document.FileId].Data, ArchiveServiceClient.Copies["http://localhost:8090/CommunityDocuments/Public/" + document.File.Id]);

			// A repeat dispatch must not add a second award detail; the contract detail is
			// replaced, shown by a new id that keeps the same award link and contract identifier.
			Assert.True(Dispatch.Send(item).Single().Success);

			Assert.Single(TenderingServiceClient.AwardDetails, d => d.RequestUniqueIdentifier == "AWD-1-REQ");
			AwardContractDetailDataContract replacement = Assert.Single(ContractDetails("AWD-1"));
			Assert.NotEqual(contractDetail.Id, replacement.Id);
			Assert.Equal((awardDetail.Id, "AWD-1-C2"), (replacement.AwardDetailAwardContractDetailId, replacement.ContractUniqueIdentifier));
		}

		[Fact]
		public void AnAmendmentWithoutThePublicityDetailTouchesNoAwardDetail()
		{
			var (item, amendment) = Dispatch.Prepare("AWD-2");
			// Dropping the IsPublic detail from the prepared amendment is what makes this dispatch
			// skip award recording, while the send itself still succeeds.
			amendment.Details.RemoveAll(d => d.TargetFieldName == RequestAmendmentDetailFieldTypeEnum.ProcedureRequest_IsPublic);

			Assert.True(Dispatch.Send(item).Single().Success);

			Assert.DoesNotContain(TenderingServiceClient.AwardDetails, d => d.RequestUniqueIdentifier == "AWD-2-REQ");
			Assert.Empty(ContractDetails("AWD-2"));
		}
	}
}
