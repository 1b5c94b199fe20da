// Stand-in for the messaging of the common library and the marketplace: messages kept in their
// message boxes in the in-memory store, and the dispatcher and send transaction that deliver them.
namespace Fenlalio.CommonLibrary.Entities.Messages
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using Fenlalio.CommonLibrary.Entities.Channels;

	/// <summary>
	/// A message in a message box.
	/// </summary>
	public class Message : MessageGenerated
	{
	}

	public class MessageGenerated : UniqueIdentifiedBaseEntity
	{
		public string ObjectReference { get; set; }
		public string SentByCompanyCode { get; set; }
		public string SentByUserCode { get; set; }
		public MessageSendOptionsEnum SendOptions { get; set; }
		public string Subject { get; set; }
		public string MessageBody { get; set; }
		public DateTime MessageDate { get; set; }
		public string From { get; set; }
		public string FromFriendlyname { get; set; }
		public string ProcedureReference { get; set; }
		public string ProcedureUniqueIdentifier { get; set; }
		public string Market { get; set; }
		public MessageTypeEnum MessageType { get; set; }
		public MessageStateEnum MessageState { get; set; }
		public MessageBox MessageBoxMessages { get; set; }
		public EntityList<MessageRecipient> Recipients { get; set; }
		public string AditionalInfo { get; set; }
		public string BuyerPPI { get; set; }
		public MessageOriginSideEnum MessageSide { get; set; }
		public string AmendmentUniqueIdentifier { get; set; }
		public bool isSent { get; set; }
		public bool isPublic { get; set; }
		public bool DisableReply { get; set; }

		/// <summary>
		/// A copy of the message; marked as new, it has no id and a new unique identifier.
		/// </summary>
		public Message Clone(bool markAsNew)
		{
			Message clone = (Message)MemberwiseClone();
			if (markAsNew)
			{
				clone.Id = 0;
				clone.UniqueIdentifier = Guid.NewGuid().ToString();
			}

			return clone;
		}

		/// <summary>
		/// Writes the message as XML.
		/// </summary>
		public void SerializeToXml(XmlWriter writer)
		{
			new XmlSerializer(typeof(Message)).Serialize(writer, this);
		}

		/// <summary>
		/// Puts the message in its message box and marks it sent.
		/// </summary>
		internal void Deliver()
		{
			isSent = true;
			MessageState = MessageStateEnum.Sent;
			if (!MessageBoxMessages.Messages.Contains((Message)this))
			{
				MessageBoxMessages.Messages.Add((Message)this);
			}

			Persist();
		}
	}

	/// <summary>
	/// A message box, known by its address COMPANY/ppi/request/dossier/box.
	/// </summary>
	public class MessageBox : MessageBoxGenerated
	{
	}

	public class MessageBoxGenerated : UniqueIdentifiedBaseEntity
	{
		public string Address { get; set; }
		public string AddressFriendlyname { get; set; }
		public EntityList<Message> Messages { get; set; } = new EntityList<Message>();
	}

	/// <summary>
	/// A recipient of a message.
	/// </summary>
	public class MessageRecipient : MessageRecipientGenerated
	{
	}

	public class MessageRecipientGenerated : UniqueIdentifiedBaseEntity
	{
		public string MessageBoxUniqueIdentifier { get; set; }
		public string Friendlyname { get; set; }
		public string CompanyCode { get; set; }
	}

	public enum MessageTypeEnum
	{
		Amendment
	}

	public enum MessageStateEnum
	{
		Delivered,
		Sent
	}

	public enum MessageOriginSideEnum
	{
		Buyer
	}
}

namespace Fenlalio.CommonLibrary.EntitiesBase.Helpers
{
	using System.Linq;
	using Fenlalio.CommonLibrary.Entities;
	using Fenlalio.CommonLibrary.Entities.Messages;

	/// <summary>
	/// Builds message box addresses and finds their boxes.
	/// </summary>
	public static class MessageBoxHelper
	{
		public static string BuildMessageBoxAddress(string companyCode, string ppi, string request, string dossier, string box)
		{
			return string.Join("/", companyCode, ppi, request, dossier, box);
		}

		/// <summary>
		/// The stored message box at the address, or a new stored one.
		/// </summary>
		public static MessageBox GetMessageBoxFromAddress(string address)
		{
			MessageBox messageBox = FindMessageBox(address);
			if (messageBox == null)
			{
				messageBox = new MessageBox() { Address = address };
				messageBox.Persist();
			}

			return messageBox;
		}

		internal static MessageBox FindMessageBox(string address)
		{
			return BaseEntity.StoredOf(typeof(MessageBox)).Cast<MessageBox>().FirstOrDefault(b => b.Address == address);
		}
	}
}

namespace NextWay.Entities.Marketplace.Helpers
{
	using Fenlalio.CommonLibrary.Entities.Messages;

	/// <summary>
	/// Reads the marketplace's message box addresses.
	/// </summary>
	public static class MessageBoxHelper
	{
		/// <summary>
		/// The address with the message type's box in its last place.
		/// </summary>
		public static string GetMessageBoxAddressByStandardAddress(string address, MessageTypeEnum messageType)
		{
			return address.Substring(0, address.LastIndexOf('/') + 1) + messageType;
		}

		public static string GetMessageBoxCompanyCodeFromMessageBoxAddress(string address)
		{
			return address.Split('/')[0];
		}

		/// <summary>
		/// The stored box's friendly name, else the address's company code.
		/// </summary>
		public static string GetMessageBoxFriendlyNameFromMessageBoxAddress(string address)
		{
			MessageBox messageBox = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.FindMessageBox(address);
			return messageBox?.AddressFriendlyname ?? GetMessageBoxCompanyCodeFromMessageBoxAddress(address);
		}
	}
}

namespace NextWay.Communication.Dispatcher.Client
{
	using System.Collections.Generic;
	using Fenlalio.CommonLibrary.Entities.Messages;

	/// <summary>
	/// Client of the dispatcher that announces messages to the PPIs related to a procedure.
	/// </summary>
	public class ClientDispatcher
	{
		/// <summary>
		/// The PPIs and the messages announced to them.
		/// </summary>
		public static readonly List<KeyValuePair<string, Message>> Announcements = new List<KeyValuePair<string, Message>>();

		/// <summary>
		/// Delivers the message into its message box, marked sent, for the PPI.
		/// </summary>
		public void SendAnnouncementMessageToRelatedPPIs(string companyCode, string ppi, Message message, bool marketplaceForwarding)
		{
			message.Deliver();
			Announcements.Add(new KeyValuePair<string, Message>(ppi, message));
		}
	}
}

namespace Fenlalio.CommonLibrary.Entities.Messages.BusinessTransactions
{
	using System;
	using Fenlalio.CommonLibrary.BusinessTransactions;

	/// <summary>
	/// Sends a message to its recipients.
	/// </summary>
	public class SendMessageBusinessTransaction : IDisposable
	{
		public SendMessageBusinessTransaction(BusinessTransaction context)
		{
		}

		public SendMessageBusinessTransactionInput Input { get; set; }

		/// <summary>
		/// Delivers the message into its message box, marked sent, and a copy into each recipient's box.
		/// </summary>
		public void Execute()
		{
			Input.Message.Deliver();
			foreach (MessageRecipient recipient in Input.Message.Recipients)
			{
				Message copy = Input.Message.Clone(true);
				copy.MessageBoxMessages = Fenlalio.CommonLibrary.EntitiesBase.Helpers.MessageBoxHelper.GetMessageBoxFromAddress(recipient.MessageBoxUniqueIdentifier);
				copy.Deliver();
			}
		}

		public void Dispose()
		{
		}
	}

	public class SendMessageBusinessTransactionInput
	{
		public Message Message { get; set; }
		public string SentByCompanyCode { get; set; }
		public string SentByUserCode { get; set; }
		public bool MarketplaceForwarding { get; set; }
		public string CatalogName { get; set; }
	}
}
