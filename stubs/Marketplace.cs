// Stand-in for the marketplace's entities and their repositories: the queries read the in-memory
// store that Persist fills, in place of the database.
namespace NextWay.Entities.Marketplace.Tendering
{
	using System;
	using System.Linq;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using Fenlalio.CommonLibrary.Entities.FlexibleSearch;
	using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
	using NextWay.Entities.Marketplace.Operations;

	/// <summary>
	/// An amendment to a procedure request.
	/// </summary>
	public class RequestAmendment : RequestAmendmentGenerated
	{
	}

	public class RequestAmendmentGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<RequestAmendment> Repository { get; } = new RequestAmendmentRepositoryGenerated();

		public string ProcedureRequestUniqueIdentifier { get; set; }
		public ProcedureRequest ProcedureRequest { get; set; }
		public string PPI { get; set; }
		public string DispatchText { get; set; }
		public DateTime? EffectiveDate { get; set; }
		public DateTime? DocumentDateTime { get; set; }
		public FenlalioReceipt PublishReceipt { get; set; }
		public EntityList<Lot> Lots { get; set; } = new EntityList<Lot>();
		public EntityList<RequestAmendmentDetail> Details { get; set; } = new EntityList<RequestAmendmentDetail>();
	}

	public class RequestAmendmentRepositoryGenerated : EntityRepository<RequestAmendment>
	{
	}

	/// <summary>
	/// One change that an amendment makes.
	/// </summary>
	public class RequestAmendmentDetail : RequestAmendmentDetailGenerated
	{
	}

	public class RequestAmendmentDetailGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<RequestAmendmentDetail> Repository { get; } = new RequestAmendmentDetailRepositoryGenerated();

		public string TargetPIMId { get; set; }
		public string TargetOutlineId { get; set; }
		public string TargetLineId { get; set; }
		public RequestAmendmentDetailFieldTypeEnum? TargetFieldName { get; set; }
		public string TargetContractDocument { get; set; }
		public string TargetWarrantyDocument { get; set; }
		public Document NewContractDocument { get; set; }
		public Document NewWarrantyDocument { get; set; }
		public ContractDocumentBooleanChangeTypeEnum? ContractDocumentChangeType { get; set; }
		public string NewPIMId { get; set; }
		public string NewOutlineId { get; set; }
		public string NewLineId { get; set; }
		public RequestAmendmentDetailChangeTypeEnum ChangeType { get; set; }
		public string OldValue { get; set; }
		public string NewValue { get; set; }
		public string QuestionType { get; set; }
		public AttestationDocumentTypeEnum? AttestationType { get; set; }
		public string TargetAttestationDocument { get; set; }
		public string ExtraInfo { get; set; }
	}

	public class RequestAmendmentDetailRepositoryGenerated : EntityRepository<RequestAmendmentDetail>
	{
		/// <summary>
		/// The details of the stored amendment with that id.
		/// </summary>
		public EntityList<RequestAmendmentDetail> ByRequestAmendmentDetails(long requestAmendmentId)
		{
			EntityList<RequestAmendmentDetail> details = new EntityList<RequestAmendmentDetail>();
			details.AddRange(BaseEntity.StoredOf(typeof(RequestAmendment)).Where(a => a.Id == requestAmendmentId).SelectMany(a => ((RequestAmendment)a).Details));
			return details;
		}
	}

	public enum RequestAmendmentDetailFieldTypeEnum
	{
		ProcedureRequest_IsPublic,
		RequestLine_Estimated_total_value_without_vat_26,
		RequestLine_Description_88,
		RequestLot_EstimatedContractValue_96,
		RequestLot_Deadline_150
	}

	public enum RequestAmendmentDetailChangeTypeEnum
	{
		Added,
		Modified,
		Removed
	}

	public enum ContractDocumentBooleanChangeTypeEnum
	{
		Required,
		NotRequired
	}

	public enum AttestationDocumentTypeEnum
	{
		Tax,
		SocialSecurity
	}

	public enum DateTypeEnum
	{
		Submission,
		Opening
	}

	/// <summary>
	/// A lot of a procedure.
	/// </summary>
	public class Lot : LotGenerated
	{
	}

	public class LotGenerated : UniqueIdentifiedBaseEntity
	{
		public string Identifier { get; set; }
		public string LotNumber { get; set; }
		public string Name { get; set; }
	}

	/// <summary>
	/// A procurement procedure's request.
	/// </summary>
	public class ProcedureRequest : ProcedureRequestGenerated
	{
	}

	public class ProcedureRequestGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<ProcedureRequest> Repository { get; } = new ProcedureRequestRepositoryGenerated();

		public string Name { get; set; }
		public string Reference { get; set; }
		public string Description { get; set; }
		public string Market { get; set; }
		public string PPI { get; set; }
		public string BuyerDossierUniqueIdentifier { get; set; }
		public string ProfileDocUniqueName { get; set; }
		public string ProcedureCurrencyCode { get; set; }
		public short? TotalsDecimalPlaces { get; set; }
		public bool? IsPublic { get; set; }
		public string TimeZoneCode { get; set; }
		public DateTime? DueDateForReceivingReplies { get; set; }
		public DateTime? DeliveryExecutionEndDate { get; set; }
		public Party OriginatorParty { get; set; }
		public RequestData Data { get; set; }
	}

	public class ProcedureRequestRepositoryGenerated : EntityRepository<ProcedureRequest>
	{
	}

	/// <summary>
	/// A request's data: its questionnaire's data sheet divisions.
	/// </summary>
	public class RequestData : RequestDataGenerated
	{
		/// <summary>
		/// Turns the items of each division into its questions.
		/// </summary>
		public void ConvertItemsToQuestions()
		{
			foreach (DataSheetDivision division in DataSheetDivisions)
			{
				division.Questions.AddRange(division.Items);
				division.Items.Clear();
			}
		}
	}

	public class RequestDataGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<RequestData> Repository { get; } = new RequestDataRepositoryGenerated();

		public EntityList<DataSheetDivision> DataSheetDivisions { get; set; }
	}

	public class RequestDataRepositoryGenerated : EntityRepository<RequestData>
	{
		/// <summary>
		/// Removes the request data with that id.
		/// </summary>
		public void PerformanceDelete(long id)
		{
			BaseEntity.StoredOf(typeof(RequestData)).RemoveAll(d => d.Id == id);
		}
	}

	/// <summary>
	/// A division of a questionnaire, with its items and questions.
	/// </summary>
	public class DataSheetDivision : DataSheetDivisionGenerated
	{
	}

	public class DataSheetDivisionGenerated : UniqueIdentifiedBaseEntity
	{
		public string Name { get; set; }
		public System.Collections.Generic.List<string> Items { get; set; } = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.List<string> Questions { get; set; } = new System.Collections.Generic.List<string>();
	}

	/// <summary>
	/// A party invited to a request.
	/// </summary>
	public class InvitedParties : InvitedPartiesGenerated
	{
	}

	public class InvitedPartiesGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<InvitedParties> Repository { get; } = new InvitedPartiesRepositoryGenerated();

		public string RequestUniqueIdentifier { get; set; }
		public string CompanyMarketplaceCode { get; set; }
		public string PPIUniqueIdentifier { get; set; }
		public string DossierUniqueIdentifier { get; set; }
		public bool IsRemoved { get; set; }
	}

	public class InvitedPartiesRepositoryGenerated : EntityRepository<InvitedParties>
	{
		/// <summary>
		/// The request's invited parties that are not removed.
		/// </summary>
		public PagedList<GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet> GetNonRemovedInvitedPartiesByRequestUID(string requestUniqueIdentifier)
		{
			PagedList<GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet> result = new PagedList<GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet>();
			result.AddRange(Stored.Where(p => p.RequestUniqueIdentifier == requestUniqueIdentifier && !p.IsRemoved).Select(p => new GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet()
			{
				CompanyMarketplaceCode = p.CompanyMarketplaceCode,
				PPIUniqueIdentifier = p.PPIUniqueIdentifier,
				DossierUniqueIdentifier = p.DossierUniqueIdentifier
			}));
			return result;
		}
	}

	public class GetNonRemovedInvitedPartiesByRequestUIDQueryResultSet : GetNonRemovedInvitedPartiesByRequestUIDQueryResultSetGenerated
	{
	}

	public class GetNonRemovedInvitedPartiesByRequestUIDQueryResultSetGenerated
	{
		public string CompanyMarketplaceCode { get; set; }
		public string PPIUniqueIdentifier { get; set; }
		public string DossierUniqueIdentifier { get; set; }
	}
}

namespace NextWay.Entities.Marketplace.TenderingSupport
{
	using System.Linq;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.FlexibleSearch;

	/// <summary>
	/// An item of a request's questionnaire; SimpleValue holds its label.
	/// </summary>
	public class BusinessItem : BusinessItemGenerated
	{
	}

	public class BusinessItemGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<BusinessItem> Repository { get; } = new BusinessItemRepositoryGenerated();

		public string RequestUniqueIdentifier { get; set; }
		public string PimId { get; set; }
		public string SimpleValue { get; set; }
	}

	public class BusinessItemRepositoryGenerated : EntityRepository<BusinessItem>
	{
		/// <summary>
		/// The request's item for the PIM id, or null.
		/// </summary>
		public BusinessItem GetQuestionLabelByRequestAndPimId(string requestUniqueIdentifier, string pimId)
		{
			return Stored.FirstOrDefault(i => i.RequestUniqueIdentifier == requestUniqueIdentifier && i.PimId == pimId);
		}
	}

	/// <summary>
	/// A value of a line that an amendment changes.
	/// </summary>
	public class BusinessItemLineValue : BusinessItemLineValueGenerated
	{
	}

	public class BusinessItemLineValueGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<BusinessItemLineValue> Repository { get; } = new BusinessItemLineValueRepositoryGenerated();

		public long AmendmentId { get; set; }
		public string Key { get; set; }
		public string Value { get; set; }
		public string TargetLineId { get; set; }
		public string NewLineId { get; set; }
	}

	public class BusinessItemLineValueRepositoryGenerated : EntityRepository<BusinessItemLineValue>
	{
		/// <summary>
		/// The amendment's stored line values.
		/// </summary>
		public PagedList<GetByAmendmentIdQueryResultSet> GetByAmendmentId(long amendmentId)
		{
			PagedList<GetByAmendmentIdQueryResultSet> result = new PagedList<GetByAmendmentIdQueryResultSet>();
			result.AddRange(Stored.Where(v => v.AmendmentId == amendmentId).Select(v => new GetByAmendmentIdQueryResultSet() { Key = v.Key, Value = v.Value, TargetLineId = v.TargetLineId, NewLineId = v.NewLineId }));
			return result;
		}
	}

	public class GetByAmendmentIdQueryResultSet : GetByAmendmentIdQueryResultSetGenerated
	{
	}

	public class GetByAmendmentIdQueryResultSetGenerated
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public string TargetLineId { get; set; }
		public string NewLineId { get; set; }
	}
}

namespace NextWay.Entities.Marketplace.Operations
{
	using System.Linq;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using Fenlalio.ReferenceData.Entities.Core;

	/// <summary>
	/// A buyer's dossier of a procedure.
	/// </summary>
	public class BuyerDossier : BuyerDossierGenerated
	{
	}

	public class BuyerDossierGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<BuyerDossier> Repository { get; } = new BuyerDossierRepositoryGenerated();

		public BuyerDossierStateEnum BaseState { get; set; }
		public string PPI { get; set; }
		public Operation Operation { get; set; }
		public CategoryRefData Category { get; set; }
	}

	public class BuyerDossierRepositoryGenerated : EntityRepository<BuyerDossier>
	{
	}

	public enum BuyerDossierStateEnum
	{
		Draft,
		Published
	}

	/// <summary>
	/// The business operation that a dossier belongs to.
	/// </summary>
	public class Operation : OperationGenerated
	{
	}

	public class OperationGenerated : UniqueIdentifiedBaseEntity
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A company taking part in a procedure.
	/// </summary>
	public class Party : PartyGenerated
	{
	}

	public class PartyGenerated : UniqueIdentifiedBaseEntity
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A contract awarded in a procedure.
	/// </summary>
	public class ProcurementContract : ProcurementContractGenerated
	{
	}

	public class ProcurementContractGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<ProcurementContract> Repository { get; } = new ProcurementContractRepositoryGenerated();

		public string PPI { get; set; }
		public string BuyerCompanyCode { get; set; }
		public string SupplierCompanyCode { get; set; }
		public decimal? ContractValue { get; set; }
		public ProcurementContractStateEnum BaseState { get; set; }
		public EntityList<Document> FinalDocuments { get; set; } = new EntityList<Document>();
	}

	public class ProcurementContractRepositoryGenerated : EntityRepository<ProcurementContract>
	{
		/// <summary>
		/// The PPI's contracts of that buyer company.
		/// </summary>
		public EntityList<ProcurementContract> GetProcurementContractByPPIForPublicityAmendment(string ppiUniqueIdentifier, string companyCode)
		{
			EntityList<ProcurementContract> contracts = new EntityList<ProcurementContract>();
			contracts.AddRange(Stored.Where(c => c.PPI == ppiUniqueIdentifier && c.BuyerCompanyCode == companyCode));
			return contracts;
		}
	}

	public enum ProcurementContractStateEnum
	{
		Draft,
		Signed
	}
}

namespace NextWay.Entities.Marketplace.ProcedureProfile
{
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Channels;

	/// <summary>
	/// A procedure profile instance (PPI): the configured profile that a procedure runs under.
	/// </summary>
	public class ProcedureProfileInstance : ProcedureProfileInstanceGenerated
	{
	}

	public class ProcedureProfileInstanceGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<ProcedureProfileInstance> Repository { get; } = new ProcedureProfileInstanceRepositoryGenerated();

		public string CatalogName { get; set; }
		public MessageSendOptionsEnum MessagesSendOptions { get; set; }
		public bool IsPublicityAmendmentActive { get; set; }
	}

	public class ProcedureProfileInstanceRepositoryGenerated : EntityRepository<ProcedureProfileInstance>
	{
		public ProcedureProfileInstance GetProcedureProfileInstanceByUniqueIdentifier(string uniqueIdentifier) => GetByUniqueIdentifier(uniqueIdentifier);
	}
}

namespace NextWay.Entities.Marketplace.References
{
	using Fenlalio.CommonLibrary.Entities;

	/// <summary>
	/// A reference to a procedure's contract notice.
	/// </summary>
	public class ContractNoticeRef : ContractNoticeRefGenerated
	{
	}

	public class ContractNoticeRefGenerated : UniqueIdentifiedBaseEntity
	{
		public static EntityRepository<ContractNoticeRef> Repository { get; } = new ContractNoticeRefRepositoryGenerated();

		public string PPI { get; set; }
		public string MessageBoxRequestAddress { get; set; }
	}

	public class ContractNoticeRefRepositoryGenerated : EntityRepository<ContractNoticeRef>
	{
		public ContractNoticeRef GetContractNoticeRefByUniqueIdentifier(string uniqueIdentifier) => GetByUniqueIdentifier(uniqueIdentifier);
	}
}
