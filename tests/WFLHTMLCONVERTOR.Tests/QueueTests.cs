/*
 * Checks that a new NotificationQueue loads only unsent notifications, that Enqueue appends to its
 * end, and that AcceptChanges writes a dequeued one back as sent.
 */
using System.Linq;
using Xunit;

namespace WFLHTMLCONVERTOR.Tests
{
    public class QueueTests
    {
        [Fact]
        public void Queue_LoadsUnsent_AndAcceptChangesWritesDequeuedAsSent()
        {
            // Notification 3 is seeded with status 2, so the queue does not load it.
            using (TestHosts oHosts = new TestHosts(
                TestHosts.sNotification("1", "a@example.com", "WF1", NotificationBodyTemplate.ActionOrNotifiedTemplate, "A^B^C")
                + TestHosts.sNotification("2", "b@example.com", "WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}")
                + TestHosts.sNotification("3", "c@example.com", "WF1", NotificationBodyTemplate.InitiatorTemplate, "{0}", 2)))
            {
                NotificationQueue oQueue = new NotificationQueue();
                Assert.Equal(new[] { "1", "2" }, oQueue.Select(n => n.ID));
                Assert.Equal(NotificationBodyTemplate.ActionOrNotifiedTemplate, oQueue.First().BodyTemplate);

                oQueue.Enqueue("d@example.com", "e@example.com", "S", "{0}", "LeaveRequest#jsmith", "WF2", "Review", 5, "jsmith", NotificationBodyTemplate.InitiatorTemplate);
                Assert.Equal("e@example.com", oQueue.Last().To);

                oQueue.Dequeue("1");
                oQueue.AcceptChanges();

                // Statuses in ID order: 1 was dequeued and becomes 1, 2 stays 0 as it was never
                // dequeued, and 3 keeps its 2; the enqueued item adds no row.
                Assert.Equal(new[] { "1", "0", "2" }, oHosts.dicStatuses().Values);
            }
        }
    }
}
