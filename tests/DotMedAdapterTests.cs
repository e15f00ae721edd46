/*
 * Checks how DotMedAdapter builds and reads hub messages: a login or prefetch request travels as
 * an inner request inside the PAYLOAD of an outer CTX_CTRL_MESSAGE publish request, and
 * GetSourcePublishRequest unwraps it again. The subscribe, notification and argument-checking
 * tests work on the XML text directly. Test parallelization is turned off for the whole assembly,
 * so these classes run one at a time, since they share a static plug-in, a config file beside the
 * binaries and hub processes.
 */
using System;
using LineshaftDotMedHelper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaNia.Tests
{
    public class DotMedAdapterTests
    {
        /// <summary>
        /// The instance name given here is what the outer request carries as OWNERINSTANCE.
        /// </summary>
        readonly DotMedAdapter m_adapter = new DotMedAdapter("Tester.1");

        [Fact]
        public void LoginRequestCarriesTheInnerRequestInItsPayload()
        {
            // Each credential is passed as a one-element array, and 42 is the message id that must
            // reach the inner request.
            string xml = m_adapter.CreateLoginRequest(new[] { "srv:81" }, new[] { "alice" }, new[] { "pw" }, new[] { "inst" }, 42);

            PublishRequest outer = m_adapter.DeserializePublishRequest(xml);
            Assert.Equal("CTX_CTRL_MESSAGE", outer.topic.name);
            Assert.Equal("ViewerPlugin", outer.GetDataElementString("MODULENAME"));
            Assert.Equal("Tester.1", outer.GetDataElementString("OWNERINSTANCE"));

            // The inner request is rebuilt from the outer request's PAYLOAD element.
            PublishRequest inner = m_adapter.GetSourcePublishRequest(outer);
            Assert.Equal("LS_PLUGIN_SETCONTEXT", inner.topic.name);
            Assert.Equal("alice", inner.GetDataElementString("LOGIN"));
            Assert.Equal("inst", inner.GetDataElementString("INSTITUTION"));
            // MESSAGE_ID is read back as a long, so 42 must compare as 42L.
            Assert.Equal(42L, inner.GetDataElementLong("MESSAGE_ID"));

            // A prefetch with the default study parameters, which leave cdp and asDone unset.
            xml = m_adapter.CreatePrefetchRequest(new DotMedAdapter.OpenStudyParams(), null, 0, new[] { "srv:81" }, new[] { "alice" }, new[] { "pw" }, new[] { "inst" }, 43);
            inner = m_adapter.GetSourcePublishRequest(m_adapter.DeserializePublishRequest(xml));
            // The default study parameters give LANGUAGE 9, the same id the language lookup
            // returns as its English default.
            Assert.Equal("9", inner.GetDataElementString("LANGUAGE"));
            // GetDataElement returns null for an element that was never written, rather than
            // throwing.
            Assert.Null(inner.GetDataElement("ASDONE"));
        }

        [Fact]
        public void SubscribeRequestNamesTopicAndTarget()
        {
            string xml = m_adapter.CreateSubscribeRequest("LS_REPORTING_TOPIC", "Tester.1");

            Assert.Contains("<p1:subscribeRequest", xml);
            Assert.Contains("<p1:target>Tester.1</p1:target>", xml);
            // The topic name element has no p1 prefix, so only its closing tag is matched.
            Assert.Contains(">LS_REPORTING_TOPIC</name>", xml);
            // CreateSubscribeRequest writes no source filter; CreateSubscribeXml is the one that
            // takes a source.
            Assert.DoesNotContain("p1:source", xml);
        }

        [Fact]
        public void ParameterIsReadOutOfANotification()
        {
            // The hub delivers a publish request to its subscribers renamed as a notifyRequest.
            string xml = m_adapter.CreatePublishXml("LS_REPORTING_TOPIC", "ReportingPlugin", "OPERATION", "<op>dictate</op>")
                .Replace("publishRequest", "notifyRequest");

            Assert.Equal("<op>dictate</op>", m_adapter.GetParameterDetails(xml, "OPERATION"));
            // A parameter that is absent comes back as an empty string, not null or an exception.
            Assert.Equal("", m_adapter.GetParameterDetails(xml, "MISSING"));
        }

        [Fact]
        public void InvalidInputIsRefused()
        {
            // An empty topic, an empty second argument and an empty server array are all refused
            // with ET_INVALIDARGS before any XML is built.
            var empty = Assert.Throws<DotMedAdapterException>(() => m_adapter.CreateSubscribeRequest("", "Tester.1"));
            Assert.Equal(ErrorType.ET_INVALIDARGS, empty.Type);
            Assert.Equal(ErrorType.ET_INVALIDARGS, Assert.Throws<DotMedAdapterException>(() => m_adapter.CreateContextResponseSubscriptionSync("Tester.1", "")).Type);
            Assert.Equal(ErrorType.ET_INVALIDARGS, Assert.Throws<DotMedAdapterException>(() => m_adapter.CreateLoginRequest(new string[0], new[] { "a" }, new[] { "p" }, new[] { "i" }, 1)).Type);

            // A notification without a PAYLOAD has no source request.
            PublishRequest noPayload = m_adapter.DeserializePublishRequest(m_adapter.CreatePublishXml("T", "S", "KEY", "v"));
            Assert.Equal(ErrorType.ET_SOURCEREQNOTFOUND, Assert.Throws<DotMedAdapterException>(() => m_adapter.GetSourcePublishRequest(noPayload)).Type);
        }
    }
}
