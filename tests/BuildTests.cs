/*
 * Checks the single failed report given when the amendment cannot be built. Parallel test runs are
 * turned off for the assembly because the tests read and write shared static stores such as the
 * recording clients and the archive.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AgentTests
{
	using System.Collections.Generic;
	using System.Linq;
	using Fenlalio.Communication.Library.DispatcherAgent;
	using Fenlalio.CommonLibrary.Entities.Communications;
	using Xunit;

	public class BuildTests
	{
		[Fact]
		public void AnAmendmentMissingFromTheStoreGivesOneFailedReportForTheFirstRecipient()
		{
			System.Xml.XmlDocument body = Dispatch.Outbox("NOT-STORED");
			// The notice file id points at no archived file, and a second recipient is added, yet
			// only one report returns, for the first recipient, carrying a NullReferenceException
			// text.
			body["PublishAmendment"]["contractNoticeFileId"].InnerText = "none";
			OutboxItem item = Dispatch.Item(body);
			item.Recipients.Add(new CommunicationAddress() { Address = "second" });

			List<DeliveryReport> reports = Dispatch.Send(item);

			DeliveryReport report = Assert.Single(reports);
			Assert.Same(item.Recipients.First(), report.Recipient);
			Assert.False(report.Success);
			Assert.StartsWith("System.NullReferenceException", report.ErrorText);
		}
	}
}
