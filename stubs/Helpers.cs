// Stand-in for the helpers of the procedure profile engine, the marketplace, the translator, the
// reference data and the receipts that the agent calls, over the in-memory store.
namespace NextWay.ProcurementProcedureProfile.Engine.Entities
{
	using System.IO;
	using System.Xml.Serialization;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Channels;
	using NextWay.Entities.Marketplace.ProcedureProfile;
	using NextWay.Entities.Marketplace.Tendering;

	/// <summary>
	/// Reads the procedure profile instances (PPIs) and writes questionnaires.
	/// </summary>
	public static class ProcedureProfileHelper
	{
		public static string GetCatalogName(string ppiUniqueIdentifier) => ProcedureProfileInstanceGenerated.Repository.GetByUniqueIdentifier(ppiUniqueIdentifier).CatalogName;

		public static MessageSendOptionsEnum GetProcedureProfileInstanceMessagesSendOptionsByUniqueIdentifier(string ppiUniqueIdentifier) => ProcedureProfileInstanceGenerated.Repository.GetByUniqueIdentifier(ppiUniqueIdentifier).MessagesSendOptions;

		public static bool IsPublicityAmendmentPropertyActive(ProcedureProfileInstance ppi) => ppi.IsPublicityAmendmentActive;

		/// <summary>
		/// The divisions as XML.
		/// </summary>
		public static byte[] SerializeQuestionnaire(EntityList<DataSheetDivision> divisions)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new XmlSerializer(typeof(EntityList<DataSheetDivision>)).Serialize(stream, divisions);
				return stream.ToArray();
			}
		}
	}
}

namespace NextWay.Entities.Marketplace.Helpers
{
	using Fenlalio.ReferenceData.Entities.Core;
	using NextWay.Entities.Marketplace.Operations;

	/// <summary>
	/// Reads the buyer dossiers.
	/// </summary>
	public static class DossierHelper
	{
		public static CategoryRefData GetCategory(BuyerDossier dossier) => dossier.Category;
	}
}

namespace Fenlalio.ReferenceData.Entities.Core
{
	using Fenlalio.CommonLibrary.Entities.Common;

	/// <summary>
	/// A category of the reference data.
	/// </summary>
	public class CategoryRefData : CategoryRefDataGenerated
	{
	}

	public class CategoryRefDataGenerated
	{
		public string Code { get; set; }
		public string Version { get; set; }
		public string Norm { get; set; }
		public LocalizedText Description { get; set; }
	}

	/// <summary>
	/// A time zone of the reference data.
	/// </summary>
	public class TimeZoneRefData : TimeZoneRefDataGenerated
	{
	}

	public class TimeZoneRefDataGenerated
	{
		public string Code { get; set; }
	}
}

namespace NextWay.ReferenceData.Entities.Client.Helpers
{
	using System;
	using Fenlalio.ReferenceData.Entities.Core;

	/// <summary>
	/// The time zones that the machine knows.
	/// </summary>
	public class TimeZoneRefDataCache
	{
		public static TimeZoneRefDataCache Instance { get; } = new TimeZoneRefDataCache();

		/// <summary>
		/// The time zone of that code, or null when the machine does not know it.
		/// </summary>
		public TimeZoneRefData Get(string code)
		{
			return TimeZoneInfo.TryFindSystemTimeZoneById(code, out _) ? new TimeZoneRefData() { Code = code } : null;
		}
	}
}

namespace Fenlalio.CommonLibrary.Services
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Formats values for display.
	/// </summary>
	public class DataFormatServiceBase
	{
		public static DataFormatServiceBase Instance { get; } = new DataFormatServiceBase();

		/// <summary>
		/// The UTC date in the time zone, in the language's full date and time pattern.
		/// </summary>
		public string FormatToLongUTCDateTimePattern(DateTime utcDate, string languageCode, string timeZoneCode)
		{
			DateTime zoned = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDate, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(timeZoneCode));
			return zoned.ToString("F", CultureInfo.GetCultureInfo(languageCode));
		}
	}
}

namespace Fenlalio.Translator.Services.Contracts.Core
{
	using System.Collections.Generic;

	public enum SentenceTypeDataContract
	{
		DataContent
	}

	/// <summary>
	/// The translated sentences, from an in-memory table.
	/// </summary>
	public static class TranslatorManager
	{
		public static readonly Dictionary<string, string> Sentences = new Dictionary<string, string>();

		/// <summary>
		/// The sentence of the key, empty when there is none.
		/// </summary>
		public static string GetSentenceValue(string key, SentenceTypeDataContract sentenceType)
		{
			return Sentences.TryGetValue(key, out string sentence) ? sentence : string.Empty;
		}
	}
}

namespace NextWay.BLTemplate.Entities.Helpers
{
	using System;
	using System.Collections.Generic;
	using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
	using NextWay.Entities.Marketplace.Tendering;

	/// <summary>
	/// The translator keys of the business line's sentences, with their default texts.
	/// </summary>
	public static class BusinessLineSentences
	{
		public static class TenderingMessages
		{
			public const string RequestAmendmentMessageSubject = "TenderingMessages_RequestAmendmentMessageSubject";
			public const string RequestAmendmentMessageSubject_DefaultValue = "Procedure amended";
			public const string RequestAmendmentMessageBody = "TenderingMessages_RequestAmendmentMessageBody";
			public const string RequestAmendmentMessageBody_DefaultValue = "The procedure {0} was amended: {1}";
		}
	}

	/// <summary>
	/// Stamps receipts.
	/// </summary>
	public class CreateReceiptHelper
	{
		/// <summary>
		/// A receipt of the procedure's amendment: now, the catalog, the procedure and its tuples.
		/// </summary>
		public FenlalioReceipt CreateProcedureAmendmentReceipt(ProcedureRequest procedure, string catalogName)
		{
			return new FenlalioReceipt()
			{
				Date = DateTime.UtcNow,
				CatalogName = catalogName,
				DocumentUniqueIdentifier = procedure.UniqueIdentifier,
				Tuples = new List<string>() { "Reference=" + procedure.Reference, "Name=" + procedure.Name }
			};
		}
	}
}

namespace NextWay.BLTemplate.Entities.Tendering.BusinessTransactions
{
	using Fenlalio.CommonLibrary.Entities.Vortalreceiver;

	/// <summary>
	/// Applies a request's amendment.
	/// </summary>
	public class ApplyRequestAmendmentBusinessTransaction
	{
		/// <summary>
		/// A copy of the receipt without its tuples.
		/// </summary>
		public static FenlalioReceipt CloneReceipt(FenlalioReceipt receipt)
		{
			return new FenlalioReceipt() { Date = receipt.Date, CatalogName = receipt.CatalogName, DocumentUniqueIdentifier = receipt.DocumentUniqueIdentifier };
		}
	}
}

namespace Fenlalio.CommonLibrary.Entities.Vortalreceiver
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A receipt that stamps a document's date.
	/// </summary>
	public class FenlalioReceipt : FenlalioReceiptGenerated
	{
	}

	public class FenlalioReceiptGenerated : UniqueIdentifiedBaseEntity
	{
		public DateTime Date { get; set; }
		public string CatalogName { get; set; }
		public string DocumentUniqueIdentifier { get; set; }
		public List<string> Tuples { get; set; } = new List<string>();
	}
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Vortalreceiver
{
	using System;
	using System.Collections.Generic;

	public class FenlalioReceiptDataContract
	{
		public DateTime Date { get; set; }
		public string CatalogName { get; set; }
		public string DocumentUniqueIdentifier { get; set; }
		public List<string> Tuples { get; set; }
	}
}

namespace Fenlalio.CommonLibrary.Services.Implementation.Vortalreceiver
{
	using System.Collections.Generic;
	using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
	using Fenlalio.CommonLibrary.Services.Contracts.Vortalreceiver;

	/// <summary>
	/// Turns receipts into their data contracts.
	/// </summary>
	public static class VortalreceiverServiceAdapter
	{
		public static FenlalioReceiptDataContract Transform(FenlalioReceipt receipt)
		{
			return new FenlalioReceiptDataContract() { Date = receipt.Date, CatalogName = receipt.CatalogName, DocumentUniqueIdentifier = receipt.DocumentUniqueIdentifier, Tuples = new List<string>(receipt.Tuples) };
		}
	}
}

namespace Fenlalio.CommonLibrary.Services.Implementation.Common
{
	using System;
	using NextWay.Entities.Marketplace.Operations;
	using NextWay.Services.Community.Contracts.Tendering;

	/// <summary>
	/// Turns common entity values into their data contracts.
	/// </summary>
	public static class CommonServiceAdapter
	{
		public static ProcurementContractStateDataContract Transform(ProcurementContractStateEnum state) => Enum.Parse<ProcurementContractStateDataContract>(state.ToString());
	}
}
