namespace Fenlalio.Communication.Library.DispatcherAgent
{
	using System.Collections.Generic;
	using Fenlalio.CommonLibrary.Entities.Communications;

	/// <summary>
	/// Base of the dispatcher agents: the dispatcher hands each outbox item to an agent and keeps
	/// the delivery reports that the agent answers.
	/// </summary>
	public abstract class DispatcherAgentBase
	{
		/// <summary>
		/// Sends the item.
		/// </summary>
		/// <param name="item">Outbox item being dispatched.</param>
		/// <param name="targetRecipients">Target recipients of the outbox item</param>
		/// <param name="isAsyncCall">if set to <c>true</c> asyncronous call.</param>
		/// <returns>Delivery reports of the outbox item dispatch.</returns>
		public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

		/// <summary>
		/// Adds one successful report for the recipient with the acknowledge type.
		/// </summary>
		protected void AddSuccessToDeliveryReportList(List<DeliveryReport> deliveryReports, CommunicationAddress recipient, AcknowledgeTypeEnum acknowledgeType)
		{
			deliveryReports.Add(new DeliveryReport() { Recipient = recipient, AcknowledgeType = acknowledgeType, Success = true });
		}

		/// <summary>
		/// Adds one failed report for the recipient holding the error text.
		/// </summary>
		protected void AddErrorsToDeliveryReportList(List<DeliveryReport> deliveryReports, CommunicationAddress recipient, string errorText)
		{
			deliveryReports.Add(new DeliveryReport() { Recipient = recipient, Success = false, ErrorText = errorText });
		}
	}
}
