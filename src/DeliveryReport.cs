namespace Fenlalio.Communication.Library.DispatcherAgent
{
	using Fenlalio.CommonLibrary.Entities.Communications;

	/// <summary>
	/// Outcome of an outbox item's dispatch to one recipient.
	/// </summary>
	public class DeliveryReport
	{
		public CommunicationAddress Recipient { get; set; }
		public AcknowledgeTypeEnum? AcknowledgeType { get; set; }
		public bool Success { get; set; }
		public string ErrorText { get; set; }
	}
}
