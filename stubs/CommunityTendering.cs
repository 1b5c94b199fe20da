// Stand-in for the community tendering service: its data contracts and an in-process client that
// keeps what it is sent and the award details it creates.
namespace NextWay.Services.Community.Contracts.Tendering
{
	using Fenlalio.CommonLibrary.BusinessTransactions;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;
	using NextWay.Services.Community.Contracts.Tendering.Generated;

	public class ContractNoticeDataContract : ContractNoticeDataContractGenerated
	{
	}

	public class ContractNoticeDateDataContract : ContractNoticeDateDataContractGenerated
	{
	}

	public class ContractNoticeDateUpdateDataContract : ContractNoticeDateUpdateDataContractGenerated
	{
	}

	public class AmendmentNoticeDetailDataContract : AmendmentNoticeDetailDataContractGenerated
	{
	}

	public enum AmendmentNoticeDetailFieldTypeDataContract
	{
		ProcedureRequest_IsPublic,
		RequestLine_Estimated_total_value_without_vat_26,
		RequestLine_Description_88,
		RequestLot_EstimatedContractValue_96,
		RequestLot_Deadline_150
	}

	public enum AmendmentNoticeDetailChangeTypeDataContract
	{
		Added,
		Modified,
		Removed
	}

	public enum ContractDocumentBooleanChangeTypeDataContract
	{
		Required,
		NotRequired
	}

	public enum AttestationDocumentTypeDataContract
	{
		Tax,
		SocialSecurity
	}

	public enum ProcurementContractStateDataContract
	{
		Draft,
		Signed
	}

	public class AwardDetailDataContract : AwardDetailDataContractGenerated
	{
	}

	public class AwardDetailCreateDataContract : AwardDetailCreateDataContractGenerated
	{
	}

	public class AwardContractDetailDataContract : AwardContractDetailDataContractGenerated
	{
	}

	public class AwardContractDetailCreateDataContract : AwardContractDetailCreateDataContractGenerated
	{
	}

	public class AwardContractDetailUpdateDataContract : AwardContractDetailUpdateDataContractGenerated
	{
	}

	public class AwardContractDetailCUDListDataContract : CUDListDataContract<AwardContractDetailCreateDataContract, AwardContractDetailUpdateDataContract>
	{
	}

	public class PublishAmendmentRequestMessage : PublishAmendmentRequestMessageGenerated
	{
		public PublishAmendmentRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class PublishAmendmentResponseMessage : PublishAmendmentResponseMessageGenerated
	{
	}

	public class GetAwardDetailByRequestUniqueIdentifierRequestMessage : GetAwardDetailByRequestUniqueIdentifierRequestMessageGenerated
	{
		public GetAwardDetailByRequestUniqueIdentifierRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class GetAwardDetailByRequestUniqueIdentifierResponseMessage : GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated
	{
	}

	public class GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessage : GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessageGenerated
	{
		public GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessage : GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessageGenerated
	{
	}

	public class CUDAwardDetailRequestMessage : CUDAwardDetailRequestMessageGenerated
	{
		public CUDAwardDetailRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class CUDAwardDetailResponseMessage : CUDAwardDetailResponseMessageGenerated
	{
	}

	public class CUDAwardContractDetailRequestMessage : CUDAwardContractDetailRequestMessageGenerated
	{
		public CUDAwardContractDetailRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class CUDAwardContractDetailResponseMessage : CUDAwardContractDetailResponseMessageGenerated
	{
	}

	public class SaveAwardContentDetailDocumentsRequestMessage : SaveAwardContentDetailDocumentsRequestMessageGenerated
	{
		public SaveAwardContentDetailDocumentsRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}
}

namespace NextWay.Services.Community.Contracts.Tendering.Generated
{
	using System;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;
	using Fenlalio.CommonLibrary.Services.Contracts.Vortalreceiver;

	public class ContractNoticeDataContractGenerated : EntityDataContract
	{
		public string RequestUniqueIdentifier { get; set; }
		public string MessageBoxRequestAddress { get; set; }
		public CUDListDataContract<ContractNoticeDateDataContract, ContractNoticeDateUpdateDataContract> Schedule { get; set; }
	}

	public class ContractNoticeDateDataContractGenerated : EntityDataContract
	{
		public long Id { get; set; }
		public long ContractNoticeScheduleId { get; set; }
		public string ExtensionData { get; set; }
		public string Label { get; set; }
		public string LabelTranslatorKey { get; set; }
		public int? OpeningEnvelopeIndex { get; set; }
		public int Order { get; set; }
		public string RequestUniqueName { get; set; }
		public DateTime? SelectedDateTime { get; set; }
		public string Type { get; set; }
	}

	/// <summary>
	/// A schedule date to update: the same fields as a schedule date.
	/// </summary>
	public class ContractNoticeDateUpdateDataContractGenerated : ContractNoticeDateDataContract
	{
	}

	public class AmendmentNoticeDetailDataContractGenerated : EntityDataContract
	{
		public string TargetPIMId { get; set; }
		public string TargetOutlineId { get; set; }
		public string TargetLineId { get; set; }
		public AmendmentNoticeDetailFieldTypeDataContract? TargetFieldName { get; set; }
		public string TargetContractDocument { get; set; }
		public string TargetWarrantyDocument { get; set; }
		public ContractDocumentBooleanChangeTypeDataContract? ContractDocumentChangeType { get; set; }
		public string NewPIMId { get; set; }
		public string NewOutlineId { get; set; }
		public string NewLineId { get; set; }
		public AmendmentNoticeDetailChangeTypeDataContract ChangeType { get; set; }
		public string OldValue { get; set; }
		public string NewValue { get; set; }
		public string QuestionType { get; set; }
		public AttestationDocumentTypeDataContract? AttestationType { get; set; }
		public string TargetAttestationDocument { get; set; }
		public string ExtraInfo { get; set; }
		public string AuxiliaryText { get; set; }
		public string TranslatorKey { get; set; }
	}

	public class AwardDetailCreateDataContractGenerated : EntityDataContract
	{
		public string RequestUniqueIdentifier { get; set; }
		public decimal AwardTotalPrice { get; set; }
		public AwardContractDetailCUDListDataContract AwardContractDetail { get; set; }
	}

	/// <summary>
	/// A stored award detail: its create fields and its id.
	/// </summary>
	public class AwardDetailDataContractGenerated : AwardDetailCreateDataContract
	{
		public long Id { get; set; }
	}

	public class AwardContractDetailCreateDataContractGenerated : EntityDataContract
	{
		public long AwardDetailAwardContractDetailId { get; set; }
		public string SupplierCode { get; set; }
		public decimal ContractValue { get; set; }
		public string LotName { get; set; }
		public string ContractUniqueIdentifier { get; set; }
		public ProcurementContractStateDataContract ContractBaseState { get; set; }
	}

	/// <summary>
	/// An award contract detail to update: its create fields and its id.
	/// </summary>
	public class AwardContractDetailUpdateDataContractGenerated : AwardContractDetailCreateDataContract
	{
		public long Id { get; set; }
	}

	public class AwardContractDetailDataContractGenerated : AwardContractDetailUpdateDataContract
	{
	}

	public class PublishAmendmentRequestMessageGenerated : RequestMessage
	{
		public string AmendmentDispatchText { get; set; }
		public string ProcedureRequestUniqueIdentifier { get; set; }
		public string RequestAmendmentUniqueIdentifier { get; set; }
		public FenlalioReceiptDataContract Receipt { get; set; }
		public string RequestAmendment { get; set; }
		public ContractNoticeDataContract UpdatedContractNotice { get; set; }
		public CustomListDataContract<ContractNoticeDateDataContract> UpdatedContractNoticeSchedule { get; set; }
		public string NewQuestionnaire { get; set; }
		public string PublicMessageFileId { get; set; }
		public CustomListDataContract<AmendmentNoticeDetailDataContract> AmendmentDetail { get; set; }
		public DateTime? EffectiveDate { get; set; }
		public string stateLabelTranslatorKey { get; set; }
	}

	public class PublishAmendmentResponseMessageGenerated
	{
		public bool Success { get; set; }
	}

	public class GetAwardDetailByRequestUniqueIdentifierRequestMessageGenerated : RequestMessage
	{
		public string RequestUniqueIdentifier { get; set; }
	}

	public class GetAwardDetailByRequestUniqueIdentifierResponseMessageGenerated
	{
		public CustomListDataContract<AwardDetailDataContract> QueryResult { get; set; }
	}

	public class GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessageGenerated : RequestMessage
	{
		public string ProcurementContractUniqueIdentifier { get; set; }
	}

	public class GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessageGenerated
	{
		public CustomListDataContract<AwardContractDetailDataContract> QueryResult { get; set; }
	}

	public class CUDAwardDetailRequestMessageGenerated : RequestMessage
	{
		public CustomListDataContract<AwardDetailCreateDataContract> EntitiesToCreate { get; set; }
	}

	public class CUDAwardDetailResponseMessageGenerated
	{
		public CustomListDataContract<AwardDetailDataContract> CreatedEntities { get; set; }
	}

	public class CUDAwardContractDetailRequestMessageGenerated : RequestMessage
	{
		public CustomListDataContract<AwardContractDetailCreateDataContract> EntitiesToCreate { get; set; }
		public CustomListDataContract<long> EntitiesToDelete { get; set; }
	}

	public class CUDAwardContractDetailResponseMessageGenerated
	{
		public CustomListDataContract<AwardContractDetailDataContract> CreatedEntities { get; set; }
	}

	public class SaveAwardContentDetailDocumentsRequestMessageGenerated : RequestMessage
	{
		public long AwardContractDetailId { get; set; }
		public CustomListDataContract<long> DocumentsList { get; set; }
	}
}

namespace NextWay.Services.Community.Contracts
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;
	using NextWay.Services.Community.Contracts.Tendering;

	/// <summary>
	/// Client of the community tendering service, answered in process: it keeps the amendments
	/// published, and the award details and award contract details it creates.
	/// </summary>
	public class TenderingServiceClient : IDisposable
	{
		private static long lastId;

		public static readonly List<PublishAmendmentRequestMessage> PublishedAmendments = new List<PublishAmendmentRequestMessage>();
		public static readonly List<AwardDetailDataContract> AwardDetails = new List<AwardDetailDataContract>();
		public static readonly List<AwardContractDetailDataContract> AwardContractDetails = new List<AwardContractDetailDataContract>();

		/// <summary>
		/// The documents linked to each award contract detail, by its id.
		/// </summary>
		public static readonly Dictionary<long, List<long>> AwardContractDetailDocuments = new Dictionary<long, List<long>>();

		/// <summary>
		/// Keeps the request; it succeeds when it names the procedure request and the amendment.
		/// </summary>
		public PublishAmendmentResponseMessage PublishAmendment(PublishAmendmentRequestMessage request)
		{
			PublishedAmendments.Add(request);
			return new PublishAmendmentResponseMessage() { Success = !string.IsNullOrEmpty(request.ProcedureRequestUniqueIdentifier) && !string.IsNullOrEmpty(request.RequestAmendmentUniqueIdentifier) };
		}

		public GetAwardDetailByRequestUniqueIdentifierResponseMessage GetAwardDetailByRequestUniqueIdentifier(GetAwardDetailByRequestUniqueIdentifierRequestMessage request)
		{
			GetAwardDetailByRequestUniqueIdentifierResponseMessage response = new GetAwardDetailByRequestUniqueIdentifierResponseMessage() { QueryResult = new CustomListDataContract<AwardDetailDataContract>() };
			response.QueryResult.AddRange(AwardDetails.Where(d => d.RequestUniqueIdentifier == request.RequestUniqueIdentifier));
			return response;
		}

		public GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessage GetAwardContractDetailByProcurementContractUniqueIdentifier(GetAwardContractDetailByProcurementContractUniqueIdentifierRequestMessage request)
		{
			GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessage response = new GetAwardContractDetailByProcurementContractUniqueIdentifierResponseMessage() { QueryResult = new CustomListDataContract<AwardContractDetailDataContract>() };
			response.QueryResult.AddRange(AwardContractDetails.Where(d => d.ContractUniqueIdentifier == request.ProcurementContractUniqueIdentifier));
			return response;
		}

		/// <summary>
		/// Creates award details, each with its new contract details, after deleting the contract
		/// details it names.
		/// </summary>
		public CUDAwardDetailResponseMessage CUDAwardDetail(CUDAwardDetailRequestMessage request)
		{
			CUDAwardDetailResponseMessage response = new CUDAwardDetailResponseMessage() { CreatedEntities = new CustomListDataContract<AwardDetailDataContract>() };
			foreach (AwardDetailCreateDataContract source in request.EntitiesToCreate.Items)
			{
				AwardDetailDataContract created = new AwardDetailDataContract()
				{
					Id = ++lastId,
					RequestUniqueIdentifier = source.RequestUniqueIdentifier,
					AwardTotalPrice = source.AwardTotalPrice,
					AwardContractDetail = new AwardContractDetailCUDListDataContract() { ExistingEntities = new CustomListDataContract<AwardContractDetailUpdateDataContract>() }
				};
				AwardDetails.Add(created);
				DeleteAwardContractDetails(source.AwardContractDetail.DeletedEntities);
				created.AwardContractDetail.ExistingEntities.AddRange(CreateAwardContractDetails(source.AwardContractDetail.NewEntities, created.Id));
				response.CreatedEntities.Add(created);
			}

			return response;
		}

		/// <summary>
		/// Deletes the contract details it names, then creates the new ones.
		/// </summary>
		public CUDAwardContractDetailResponseMessage CUDAwardContractDetail(CUDAwardContractDetailRequestMessage request)
		{
			DeleteAwardContractDetails(request.EntitiesToDelete);
			CUDAwardContractDetailResponseMessage response = new CUDAwardContractDetailResponseMessage() { CreatedEntities = new CustomListDataContract<AwardContractDetailDataContract>() };
			response.CreatedEntities.AddRange(CreateAwardContractDetails(request.EntitiesToCreate, null));
			return response;
		}

		/// <summary>
		/// Links the documents to the award contract detail.
		/// </summary>
		public void SaveAwardContentDetailDocuments(SaveAwardContentDetailDocumentsRequestMessage request)
		{
			AwardContractDetailDocuments[request.AwardContractDetailId] = request.DocumentsList.Items.ToList();
		}

		public void Dispose()
		{
		}

		private static void DeleteAwardContractDetails(CustomListDataContract<long> ids)
		{
			if (ids != null)
			{
				AwardContractDetails.RemoveAll(d => ids.Items.Contains(d.Id));
			}
		}

		private static List<AwardContractDetailDataContract> CreateAwardContractDetails(CustomListDataContract<AwardContractDetailCreateDataContract> sources, long? awardDetailId)
		{
			List<AwardContractDetailDataContract> created = sources.Items.Select(source => new AwardContractDetailDataContract()
			{
				Id = ++lastId,
				AwardDetailAwardContractDetailId = awardDetailId ?? source.AwardDetailAwardContractDetailId,
				SupplierCode = source.SupplierCode,
				ContractValue = source.ContractValue,
				LotName = source.LotName,
				ContractUniqueIdentifier = source.ContractUniqueIdentifier,
				ContractBaseState = source.ContractBaseState
			}).ToList();
			AwardContractDetails.AddRange(created);
			return created;
		}
	}
}
