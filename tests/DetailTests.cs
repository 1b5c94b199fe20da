/*
 * Checks the order and display texts of the notice details published for an amendment after five
 * details of different kinds are added to the prepared ones. It then checks one lot value again
 * after the totals decimal places setting is cleared.
 */
namespace AgentTests
{
	using System.Globalization;
	using System.Linq;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Entities.Marketplace.TenderingSupport;
	using NextWay.Services.Community.Contracts.Tendering;
	using Xunit;

	public class DetailTests
	{
		[Fact]
		public void EachDetailCarriesItsDisplayTexts()
		{
			// Invariant culture fixes number formatting, so the expected texts use a comma for
			// thousands and a dot for decimals.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var (item, amendment) = Dispatch.Prepare("DET-1");
			amendment.Details.AddRange(new[]
			{
				new RequestAmendmentDetail() { NewContractDocument = new Document() { UniqueIdentifier = "NEW-CD" }, ContractDocumentChangeType = ContractDocumentBooleanChangeTypeEnum.NotRequired },
				new RequestAmendmentDetail() { NewWarrantyDocument = new Document() { UniqueIdentifier = "NEW-WD" }, TargetWarrantyDocument = "OLD-WD", AttestationType = AttestationDocumentTypeEnum.SocialSecurity },
				new RequestAmendmentDetail() { TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLot_Deadline_150, ExtraInfo = "Opening||KEY1" },
				new RequestAmendmentDetail() { TargetFieldName = RequestAmendmentDetailFieldTypeEnum.RequestLot_Deadline_150, ExtraInfo = "Opening||" },
				new RequestAmendmentDetail() { TargetPIMId = "PIM-9", NewLineId = "L9" }
			});
			// The line value is stored under the amendment id and line L9, which the PIM detail
			// uses to show its item code; the published text is then "X9 - " with no auxiliary
			// text.
			new BusinessItemLineValue() { AmendmentId = amendment.Id, NewLineId = "L9", Key = "ItemCode", Value = "X9" }.Persist();

			Assert.True(Dispatch.Send(item).Single().Success);

			AmendmentNoticeDetailDataContract[] details = Dispatch.Published("DET-1").AmendmentDetail.Items.ToArray();
			// Twelve details come back: the seven prepared ones first, then the five added above
			// in the same order, at indexes 7 to 11.
			Assert.Equal(12, details.Length);
			Assert.Equal(("45261000 - Roof works", "Roof item", AmendmentNoticeDetailChangeTypeDataContract.Modified), (details[0].NewValue, details[0].AuxiliaryText, details[0].ChangeType));
			Assert.Equal(("Old label", "PIM-NEW", AmendmentNoticeDetailFieldTypeDataContract.RequestLine_Description_88), (details[1].OldValue, details[1].NewValue, details[1].TargetFieldName.Value));
			Assert.Equal(("Window frames", "L3", AmendmentNoticeDetailChangeTypeDataContract.Added), (details[2].AuxiliaryText, details[2].NewLineId, details[2].ChangeType));
			// With the decimal places of the first send, the lot amounts show three decimals, as
			// in -5.000 and 1,234.500 EUR.
			Assert.Equal(("2 - Windows", "-5.000 EUR", "1,234.500 EUR"), (details[3].AuxiliaryText, details[3].OldValue, details[3].NewValue));
			Assert.Equal("ProcedureProfile_Works_OpenProcedure_Schedule_Submission_Phase_PH1", details[4].TranslatorKey);
			Assert.Equal(("1,000.000 EUR", "n/a EUR"), (details[5].OldValue, details[5].NewValue));
			Assert.Equal(("false", "true"), (details[6].OldValue, details[6].NewValue));
			Assert.Equal(("NEW-CD", ContractDocumentBooleanChangeTypeDataContract.NotRequired), (details[7].TargetContractDocument, details[7].ContractDocumentChangeType.Value));
			Assert.Equal(("OLD-WD", AttestationDocumentTypeDataContract.SocialSecurity), (details[8].TargetWarrantyDocument, details[8].AttestationType.Value));
			// A deadline detail with a key after the || gets a configured-date label key built
			// from that key, while details[10], with nothing after the ||, gets the schedule label
			// key built from Opening.
			Assert.Equal("ProcedureProfile_Works_OpenProcedure_ConfiguredDateLabelFor_KEY1", details[9].TranslatorKey);
			Assert.Equal("ProcedureProfile_Works_OpenProcedure_Schedule_Opening", details[10].TranslatorKey);
			Assert.Equal(("X9 - ", null), (details[11].NewValue, details[11].AuxiliaryText));

			((ProcedureRequestGenerated)amendment.ProcedureRequest).TotalsDecimalPlaces = null;
			// With TotalsDecimalPlaces cleared just above, the same lot value is formatted with
			// two decimals, so -5.000 becomes -5.00 and 1,234.500 becomes 1,234.50.
			Dispatch.Send(item);

			AmendmentNoticeDetailDataContract lotValue = Dispatch.Published("DET-1").AmendmentDetail.Items[3];
			Assert.Equal(("-5.00 EUR", "1,234.50 EUR"), (lotValue.OldValue, lotValue.NewValue));
		}
	}
}
