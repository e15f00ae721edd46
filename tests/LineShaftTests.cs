/*
 * Starts a real hub process for each test and connects wrappers and plain HubConnections to it,
 * checking that messages cross the hub in both directions, that the hub filters by source and
 * honours loopback, and that a hub failure surfaces as LineShaftNotRunningException. Deliveries
 * are collected in blocking collections and taken with a timeout, so a message that never arrives
 * fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using LineshaftDotMedHelper;
using LineShaftWrapper;
using Xunit;

namespace ObdaNia.Tests
{
    public class LineShaftTests
    {
        readonly DotMedAdapter m_adapter = new DotMedAdapter("Tests.1");

        /// <summary>
        /// Waits up to five seconds for the next delivered message.
        /// </summary>
        static string Take(BlockingCollection<string> received)
        {
            string xml;
            Assert.True(received.TryTake(out xml, 5000), "nothing delivered");
            return xml;
        }

        [Fact]
        public void FactoryWrapperSendsAndReceivesThroughTheHub()
        {
            using (var hub = new HubProcess())
            using (var layout = new InstalledLayout("[SERVER srv:81]\nMIV=2.0\n"))
            {
                // The built wrapper library is copied into the 2.0 folder that the server section
                // names, so the factory can find and load it.
                layout.Install("2.0", "LineShaftWrapper.dll", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LineShaftWrapper.dll"));
                ILineShaftWrapperAPI wrapper = new LineShaftWrapperFactory().CreateLineShaftWrapperAPI("srv:81");
                Assert.NotNull(wrapper);
                var received = new BlockingCollection<string>();
                // Notifications for the subscription arrive through OnInvokeAPI.
                wrapper.OnInvokeAPI += received.Add;
                wrapper.InvokeAPI(m_adapter.CreateSubscribeRequest("VIEWER_STATE", "Tests.1"));

                // A second, plain connection publishes as ViewerPlugin; the hub delivers it to the
                // wrapper's subscription.
                var plugin = new HubConnection();
                plugin.Hub.InvokeAPI(m_adapter.CreatePublishXml("VIEWER_STATE", "ViewerPlugin", "STATE", "loaded"));

                Assert.Equal("loaded", m_adapter.GetParameterDetails(Take(received), "STATE"));
                wrapper.Dispose();
            }
        }

        [Fact]
        public void ReportingWrapperWrapsOperationsAndPassesOperationsBack()
        {
            using (var hub = new HubProcess())
            {
                var plugin = new HubConnection();
                // This connection subscribes with target ReportingPlugin, so it receives what the
                // reporting wrapper publishes.
                plugin.Hub.InvokeAPI(m_adapter.CreateSubscribeRequest("CTX_CTRL_MESSAGE", "ReportingPlugin"));
                var reporting = new ReportingWrapper.ReportingWrapper("Tests");
                var received = new BlockingCollection<string>();
                reporting.OnInvokeAPI += received.Add;

                reporting.InvokeAPI("<dictate />");

                // The notification is renamed back to a publish request so the adapter can parse
                // it.
                PublishRequest sent = m_adapter.DeserializePublishRequest(plugin.Next().Replace("notifyRequest", "publishRequest"));
                Assert.Equal("ReportingPlugin", sent.GetDataElementString("MODULENAME"));
                // The name given to the wrapper is prefixed with ReportingWrapper to form the
                // owner instance.
                Assert.Equal("ReportingWrapper.Tests", sent.GetDataElementString("OWNERINSTANCE"));
                Assert.Equal("<dictate />", sent.GetDataElementString("OPERATION"));
                // The same operation is also handed back to the wrapper's own listener.
                Assert.Equal("<dictate />", Take(received));
                reporting.Dispose();
            }
        }

        [Fact]
        public void HubRoutesBySourceFilterAndLoopback()
        {
            using (var hub = new HubProcess())
            {
                var subscriber = new HubConnection();
                var publisher = new HubConnection();
                // The subscriber asks only for messages from source Wanted, while the publisher
                // subscribes to the topic with no source filter.
                subscriber.Hub.InvokeAPI(m_adapter.CreateSubscribeXml("TOPIC", "Wanted"));
                publisher.Hub.InvokeAPI(m_adapter.CreateSubscribeXml("TOPIC", ""));

                // Deliveries to one connection keep their order, so the first one tells what was skipped.
                publisher.Hub.InvokeAPI(m_adapter.CreatePublishXml("TOPIC", "Other", "N", "1"));
                publisher.Hub.InvokeAPI(m_adapter.CreatePublishXml("TOPIC", "Wanted", "N", "2"));
                Assert.Equal("2", m_adapter.GetParameterDetails(subscriber.Next(), "N"));

                string loopback = m_adapter.CreatePublishXml("TOPIC", "Wanted", "N", "3");
                // Publish requests are built with loopback off, so the publisher never received
                // the first two messages; with loopback on, the third comes back to it first.
                publisher.Hub.InvokeAPI(loopback.Replace("<p1:allowLoopback>false", "<p1:allowLoopback>true"));
                Assert.Equal("3", m_adapter.GetParameterDetails(publisher.Next(), "N"));
            }
        }

        [Fact]
        public void DeadHubEndsInLineShaftNotRunning()
        {
            ILineShaftWrapperAPI wrapper;
            using (var hub = new HubProcess())
            {
                wrapper = new LineShaftWrapper.LineShaftWrapper("srv:81");
                var reporting = new ReportingWrapper.ReportingWrapper("Tests");
                // The failure in another display language.
                var localized = new System.Runtime.InteropServices.COMException("Der RPC-Server ist nicht verfügbar.", unchecked((int)0x800706BA));
                // The exception is matched by its HRESULT, not its text, so a message in another
                // language still turns into each wrapper's own LineShaftNotRunningException.
                Assert.Throws<LineShaftNotRunningException>(() => ((LineShaftWrapper.LineShaftWrapper)wrapper).HandleComException(localized));
                Assert.Throws<ReportingWrapper.LineShaftNotRunningException>(() => reporting.HandleComException(localized));
                hub.Kill();
                // Once the hub is killed, both wrappers fail with the same exception on their next
                // call.
                Assert.Throws<LineShaftNotRunningException>(() => wrapper.InvokeAPI(m_adapter.CreateSubscribeRequest("T", "Tests.1")));
                Assert.Throws<ReportingWrapper.LineShaftNotRunningException>(() => reporting.InvokeAPI("<dictate />"));
            }
            // With no hub running, the wrapper cannot attach (its own launch of the hub's Windows path fails here).
            Assert.ThrowsAny<Exception>(() => new LineShaftWrapper.LineShaftWrapper("srv:81"));
        }
    }
}
