// Stand-in for the common library's communication entities: the outbox item that the dispatcher
// hands to an agent, its recipients and the channels a message is sent through.
namespace Fenlalio.CommonLibrary.Entities.Communications
{
	using System;

	/// <summary>
	/// An item waiting in the outbox to be dispatched.
	/// </summary>
	public class OutboxItem : OutboxItemGenerated
	{
	}

	public class OutboxItemGenerated : UniqueIdentifiedBaseEntity
	{
		public string ContentData { get; set; }
		public EntityList<CommunicationAddress> Recipients { get; set; } = new EntityList<CommunicationAddress>();
		public DateTime Timestamp { get; set; }
	}

	/// <summary>
	/// A recipient's address.
	/// </summary>
	public class CommunicationAddress : CommunicationAddressGenerated
	{
	}

	public class CommunicationAddressGenerated : UniqueIdentifiedBaseEntity
	{
		public string Address { get; set; }
	}

	/// <summary>
	/// How a recipient acknowledged a dispatch.
	/// </summary>
	public enum AcknowledgeTypeEnum
	{
		Delivery
	}
}

namespace Fenlalio.CommonLibrary.Entities.Channels
{
	/// <summary>
	/// The channels a message is sent through.
	/// </summary>
	public enum MessageSendOptionsEnum
	{
		Platform,
		PlatformAndEmail
	}
}
