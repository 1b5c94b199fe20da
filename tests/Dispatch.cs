namespace AgentTests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using Fenlalio.Communication.Library.DispatcherAgent;
	using Fenlalio.Communication.Library.PublishAmendmentDispatcherAgent;
	using Fenlalio.CommonLibrary.Entities.Communications;
	using NextWay.Entities.Marketplace.Tendering;
	using NextWay.Services.Community.Contracts;
	using NextWay.Services.Community.Contracts.Tendering;
	using PublishAmendmentExample;

	/// <summary>
	/// Runs the agent as the host does, each test on a procedure of its own in the process-wide store.
	/// </summary>
	internal static class Dispatch
	{
		internal static XmlDocument Outbox(string key)
		{
			XmlDocument body = new XmlDocument();
			body.Load(Path.Combine(AppContext.BaseDirectory, "PublishAmendment.xml"));
			body["PublishAmendment"]["amendmentUniqueIdentifier"].InnerText = key;
			body["PublishAmendment"]["contractNoticeUniqueIdentifier"].InnerText = key + "-CN";
			return body;
		}

		/// <summary>
		/// Fills the store from the example's outbox XML with that key, the edit applied.
		/// </summary>
		internal static (OutboxItem Item, RequestAmendment Amendment) Prepare(string key, Action<XmlElement> edit = null)
		{
			XmlDocument body = Outbox(key);
			edit?.Invoke(body["PublishAmendment"]);
			RequestAmendment amendment = ExampleData.Fill(body);
			return (Item(body), amendment);
		}

		internal static OutboxItem Item(XmlDocument body)
		{
			OutboxItem item = new OutboxItem() { ContentData = body.OuterXml, Timestamp = new DateTime(2026, 12, 1, 10, 30, 0) };
			item.Recipients.Add(new CommunicationAddress() { Address = "community" });
			return item;
		}

		internal static List<DeliveryReport> Send(OutboxItem item) => new PublishAmendmentDispatcherAgent().SendItem(item, item.Recipients, false).ToList();

		internal static PublishAmendmentRequestMessage Published(string key) => TenderingServiceClient.PublishedAmendments.Last(p => p.RequestAmendmentUniqueIdentifier == key);
	}
}
