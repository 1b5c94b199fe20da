// Stand-in for the common library that the agent is written against: entities kept in an in-memory
// store in place of the database, the lists, the call context and the data contract bases.
namespace Fenlalio.CommonLibrary.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Transactions;
	using Fenlalio.CommonLibrary.Entities.FlexibleSearch;

	/// <summary>
	/// Base of every entity: Persist keeps it in the in-memory store, one list per type.
	/// </summary>
	public abstract class BaseEntity
	{
		private static readonly Dictionary<Type, List<BaseEntity>> store = new Dictionary<Type, List<BaseEntity>>();
		private static long lastId;

		public long Id { get; set; }

		public static TransactionOptions DefaultTransactionOptions => new TransactionOptions() { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TransactionManager.DefaultTimeout };

		/// <summary>
		/// Keeps the entity in the store, once, with the next id when it has none.
		/// </summary>
		public void Persist()
		{
			if (Id == 0)
			{
				Id = ++lastId;
			}

			List<BaseEntity> stored = StoredOf(GetType());
			if (!stored.Contains(this))
			{
				stored.Add(this);
			}
		}

		internal static List<BaseEntity> StoredOf(Type type)
		{
			if (!store.TryGetValue(type, out List<BaseEntity> entities))
			{
				store[type] = entities = new List<BaseEntity>();
			}

			return entities;
		}
	}

	/// <summary>
	/// An entity known by a unique identifier.
	/// </summary>
	public abstract class UniqueIdentifiedBaseEntity : BaseEntity
	{
		public string UniqueIdentifier { get; set; }
	}

	/// <summary>
	/// Reads the stored entities of one type.
	/// </summary>
	public class EntityRepository<T> where T : UniqueIdentifiedBaseEntity
	{
		protected static IEnumerable<T> Stored => BaseEntity.StoredOf(typeof(T)).Cast<T>().ToList();

		public T GetByUniqueIdentifier(string uniqueIdentifier) => Stored.FirstOrDefault(e => e.UniqueIdentifier == uniqueIdentifier);
	}

	/// <summary>
	/// A list of entities.
	/// </summary>
	public class EntityList<T> : PagedList<T>
	{
	}

	/// <summary>
	/// What a clone of an entity keeps.
	/// </summary>
	public class EntityCloneConfiguration
	{
		public bool CleanParents { get; set; }
		public bool MarkAsNew { get; set; }
	}
}

namespace Fenlalio.CommonLibrary.Entities.FlexibleSearch
{
	/// <summary>
	/// One page of a query's results.
	/// </summary>
	public class PagedList<T> : System.Collections.Generic.List<T>
	{
	}
}

namespace Fenlalio.CommonLibrary.Collections
{
	/// <summary>
	/// A list carried by the data contracts.
	/// </summary>
	public class CustomList<T> : System.Collections.Generic.List<T>
	{
	}
}

namespace Fenlalio.CommonLibrary.Entities.Common
{
	/// <summary>
	/// A text with its default value.
	/// </summary>
	public class LocalizedText
	{
		public string DefaultValue { get; set; }
	}
}

namespace Fenlalio.CommonLibrary.EntitiesBase.Helpers
{
	using System.Globalization;

	/// <summary>
	/// The culture that the entities format values in.
	/// </summary>
	public static class EntitiesCultureHelper
	{
		public static CultureInfo Current => CultureInfo.CurrentCulture;
	}
}

namespace Fenlalio.CommonLibrary.Serialization
{
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using Fenlalio.CommonLibrary.Entities;

	/// <summary>
	/// Writes entities as XML.
	/// </summary>
	public static class BaseEntityDeserializer
	{
		/// <summary>
		/// The entity's XML, without declaration.
		/// </summary>
		public static string SerializeEntity(BaseEntity entity)
		{
			StringBuilder xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings() { OmitXmlDeclaration = true }))
			{
				new XmlSerializer(entity.GetType()).Serialize(writer, entity);
			}

			return xml.ToString();
		}
	}
}

namespace Fenlalio.CommonLibrary.Common
{
	/// <summary>
	/// The applications that call the services.
	/// </summary>
	public enum ApplicationNamesEnum
	{
		CommunityServices
	}
}

namespace Fenlalio.CommonLibrary.SOA
{
	using System;
	using Fenlalio.CommonLibrary.Common;

	/// <summary>
	/// The calling application.
	/// </summary>
	public class ApplicationInfo
	{
		public DateTime ClientApplicationDateTime { get; set; }
		public ApplicationNamesEnum ClientApplicationName { get; set; }
	}

	/// <summary>
	/// The calling user's session.
	/// </summary>
	public class SessionInfo
	{
		public string ResponsibleUser { get; set; }
		public string LoggedCompanyCode { get; set; }
		public string CultureCode { get; set; }
		public string LanguageCode { get; set; }
	}

	/// <summary>
	/// The process and document that the call is about.
	/// </summary>
	public class ProcessInfo
	{
		public string ProcessCode { get; set; }
		public string ProcessCodeBuyerSide { get; set; }
		public string DocumentIdentifier { get; set; }
		public string DocumentType { get; set; }
	}
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
	using System;
	using Fenlalio.CommonLibrary.SOA;

	/// <summary>
	/// The context of a call: its application, session and process, or those of its parent.
	/// </summary>
	public class BusinessTransaction : IDisposable
	{
		public BusinessTransaction(string name, ApplicationInfo application, SessionInfo session, ProcessInfo process, bool shouldCreateLog)
		{
			Session = session;
			Process = process;
			ShouldCreateLog = shouldCreateLog;
		}

		public BusinessTransaction(string name, BusinessTransaction parent) : this(name, null, parent.Session, parent.Process, parent.ShouldCreateLog)
		{
		}

		public SessionInfo Session { get; }
		public ProcessInfo Process { get; }
		public bool ShouldCreateLog { get; set; }

		public void Dispose()
		{
		}
	}
}

namespace Fenlalio.CommonLibrary.Services.Contracts.Messages
{
	using Fenlalio.CommonLibrary.BusinessTransactions;
	using Fenlalio.CommonLibrary.Collections;

	/// <summary>
	/// Base of the service data contracts.
	/// </summary>
	public class EntityDataContract
	{
		public string AuditFields { get; set; }
		public string InternalUID { get; set; }
		public long VersionNumber { get; set; }
	}

	/// <summary>
	/// A list of data contracts.
	/// </summary>
	public class CustomListDataContract<T>
	{
		public CustomList<T> Items { get; set; } = new CustomList<T>();
		public int Count => Items.Count;

		public void Add(T item) => Items.Add(item);

		public void AddRange(System.Collections.Generic.IEnumerable<T> items) => Items.AddRange(items);
	}

	/// <summary>
	/// The data contracts to create, update and delete.
	/// </summary>
	public class CUDListDataContract<TCreate, TUpdate>
	{
		public CustomListDataContract<TCreate> NewEntities { get; set; }
		public CustomListDataContract<TUpdate> ExistingEntities { get; set; }
		public CustomListDataContract<long> DeletedEntities { get; set; }
	}

	/// <summary>
	/// Base of the service requests, made within a call context.
	/// </summary>
	public abstract class RequestMessage
	{
		public BusinessTransaction Context { get; set; }
	}
}
