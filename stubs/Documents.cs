// Stand-in for the common library's documents and the community documents service: an in-process
// service that keeps the documents it creates, and the adapters between entities and contracts.
namespace Fenlalio.CommonLibrary.Entities.Documents
{
	using System;

	/// <summary>
	/// A document whose file is in the archive.
	/// </summary>
	public class Document : DocumentGenerated
	{
	}

	public class DocumentGenerated : UniqueIdentifiedBaseEntity
	{
		public string Name { get; set; }
		public string FileId { get; set; }
		public string KeyLocation { get; set; }
		public DocumentStateEnum State { get; set; }

		/// <summary>
		/// A copy of the document; marked as new, it has no id and a new unique identifier.
		/// </summary>
		public Document Clone(EntityCloneConfiguration configuration)
		{
			Document clone = (Document)MemberwiseClone();
			if (configuration.MarkAsNew)
			{
				clone.Id = 0;
				clone.UniqueIdentifier = Guid.NewGuid().ToString();
			}

			return clone;
		}
	}

	public enum DocumentStateEnum
	{
		Pending,
		Loaded
	}
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Documents
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using Fenlalio.CommonLibrary.BusinessTransactions;
	using Fenlalio.CommonLibrary.Services.Contracts.Documents.Generated;
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;

	public class DocumentDataContract : DocumentDataContractGenerated
	{
	}

	public class DocumentCreateDataContract : DocumentCreateDataContractGenerated
	{
	}

	public class FileDataContract : FileDataContractGenerated
	{
	}

	public enum DocumentStateDataContract
	{
		Pending,
		Loaded
	}

	public class CUDDocumentRequestMessage : CUDDocumentRequestMessageGenerated
	{
		public CUDDocumentRequestMessage(BusinessTransaction context)
		{
			Context = context;
		}
	}

	public class CUDDocumentResponseMessage : CUDDocumentResponseMessageGenerated
	{
	}

	/// <summary>
	/// Client of the community documents service, answered in process.
	/// </summary>
	public class DocumentsServiceClient : IDisposable
	{
		private static long lastId;

		/// <summary>
		/// The documents the service created.
		/// </summary>
		public static readonly List<DocumentDataContract> Documents = new List<DocumentDataContract>();

		public DocumentsServiceClient(EndpointAddress endpointAddress)
		{
		}

		/// <summary>
		/// Creates the documents, each with a new id and a new file.
		/// </summary>
		public CUDDocumentResponseMessage CUDDocument(CUDDocumentRequestMessage request)
		{
			CUDDocumentResponseMessage response = new CUDDocumentResponseMessage() { CreatedEntities = new CustomListDataContract<DocumentDataContract>() };
			foreach (DocumentCreateDataContract source in request.EntitiesToCreate.Items)
			{
				DocumentDataContract created = new DocumentDataContract() { Id = ++lastId, File = new FileDataContract() { Id = ++lastId }, Name = source.Name, FileId = source.FileId, KeyLocation = source.KeyLocation, State = source.State };
				Documents.Add(created);
				response.CreatedEntities.Add(created);
			}

			return response;
		}

		public void Dispose()
		{
		}
	}
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Documents.Generated
{
	using Fenlalio.CommonLibrary.Services.Contracts.Messages;

	public class DocumentDataContractGenerated : EntityDataContract
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public string FileId { get; set; }
		public string KeyLocation { get; set; }
		public DocumentStateDataContract State { get; set; }
		public FileDataContract File { get; set; }
	}

	public class DocumentCreateDataContractGenerated : EntityDataContract
	{
		public string Name { get; set; }
		public string FileId { get; set; }
		public string KeyLocation { get; set; }
		public DocumentStateDataContract State { get; set; }
	}

	public class FileDataContractGenerated : EntityDataContract
	{
		public long Id { get; set; }
	}

	public class CUDDocumentRequestMessageGenerated : RequestMessage
	{
		public CustomListDataContract<DocumentCreateDataContract> EntitiesToCreate { get; set; }
	}

	public class CUDDocumentResponseMessageGenerated
	{
		public CustomListDataContract<DocumentDataContract> CreatedEntities { get; set; }
	}
}

namespace Fenlalio.CommonLibrary.Services.Implementation.Documents
{
	using System;
	using Fenlalio.CommonLibrary.Entities.Documents;
	using Fenlalio.CommonLibrary.Services.Contracts.Documents;

	/// <summary>
	/// Turns document entities into data contracts.
	/// </summary>
	public static class DocumentsServiceAdapter
	{
		public static DocumentDataContract Transform(Document document)
		{
			return new DocumentDataContract()
			{
				Id = document.Id,
				Name = document.Name,
				FileId = document.FileId,
				KeyLocation = document.KeyLocation,
				State = Enum.Parse<DocumentStateDataContract>(document.State.ToString())
			};
		}
	}
}

namespace Fenlalio.CommonLibrary.Entities.Documents.BusinessTransactions
{
	using Fenlalio.CommonLibrary.Services.Contracts.Documents;

	/// <summary>
	/// Turns document data contracts into the contracts that create them.
	/// </summary>
	public static class DocumentsServiceContractsAdapter
	{
		public static DocumentCreateDataContract TransformToCreateAttributeGroup(DocumentDataContract document)
		{
			return new DocumentCreateDataContract() { Name = document.Name, FileId = document.FileId, KeyLocation = document.KeyLocation, State = document.State };
		}
	}
}
