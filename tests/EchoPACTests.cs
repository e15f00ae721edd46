/*
 * Drives EchoPACWcfWrapper with text commands and checks the answers it reports through its
 * callback, which the constructor queues so Expect can wait for them in order. A separate
 * EchoLoaderProcess plays the workstation the wrapper talks to. Tests change polling and timeouts
 * by writing a config file beside the binaries, and Dispose stops polling on the plug-in shared by
 * every wrapper and deletes that file, so each test starts from the defaults.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using EPPCWcfWrapper;
using Xunit;

namespace ObdaNia.Tests
{
    public class EchoPACTests : IDisposable
    {
        /// <summary>
        /// Written by some tests and deleted in Dispose.
        /// </summary>
        static readonly string Config = Path.Combine(StandIn.Bin, "EPPCWcfWrapper.dll.config");
        readonly BlockingCollection<string> m_answers = new BlockingCollection<string>();
        readonly string m_launchFile = Path.Combine(StandIn.Bin, "EchoLoader.exe");
        /// <summary>
        /// Not readonly: tests replace it or set it to null once it is disposed, and Dispose skips
        /// a null one.
        /// </summary>
        EchoLoaderProcess m_workstation = new EchoLoaderProcess();
        readonly EchoPACWcfWrapper m_wrapper;

        public EchoPACTests()
        {
            // Every answer the wrapper sends is queued here for Expect.
            m_wrapper = new EchoPACWcfWrapper(answer => m_answers.Add(new string(answer)), "");
        }

        public void Dispose()
        {
            // Polling lives on a static plug-in, so it must be stopped or it would run on into the
            // next test.
            EchoPACWcfWrapper.plugin.ExecuteTerminationOfPolling();
            // A poll already under way still runs, on the plug-in's shared connection.
            System.Threading.Thread.Sleep(500);
            if (m_workstation != null) m_workstation.Dispose();
            File.Delete(Config);
        }

        static void WriteConfig(string settings)
        {
            // The whole file is rewritten each time, so only the settings passed in the last call
            // apply.
            File.WriteAllText(Config, "<?xml version=\"1.0\"?><configuration><appSettings>" + settings + "</appSettings></configuration>");
        }

        /// <summary>Skips the answers before the expected one, and fails if it does not come.</summary>
        void Expect(string answer)
        {
            Expect(next => next == answer, answer);
        }

        /// <summary>
        /// Takes answers one by one, waiting up to ten seconds for each, until one passes the
        /// check, and returns it; the skipped answers are consumed and listed in the failure
        /// message.
        /// </summary>
        string Expect(Func<string, bool> expected, string description)
        {
            string next;
            string seen = "";
            do
            {
                Assert.True(m_answers.TryTake(out next, 10000), "no answer " + description + " after: " + seen);
                seen += next + " | ";
            } while (!expected(next));
            return next;
        }

        [Fact]
        public void VersionAndStatusAreAnsweredAsNameIdData()
        {
            m_wrapper.ProcessMessage("Version");
            Expect("SWVersion,0,7.1");
            m_wrapper.ProcessMessage("Status");
            // Before any launch the wrapper reports the sleep state with id 1.
            Expect("RunState,1,sleep");
        }

        [Fact]
        public void LaunchWithPollingWaitsForTheWorkstationThenExitAndTerminateStopPolling()
        {
            // Launch file and license names are comma separated; after CCIBundle each license adds
            // one option, MVA giving 4DMVAssessment and RVF giving 4DRVFunction.
            m_wrapper.ProcessMessage(m_launchFile + ",eplt_EchoPAC_4D_MVA,eplt_EchoPAC_4D_RVF");
            // Polling is already running when ProcessMessage returns, before any answer arrives.
            Assert.True(EPPCBridgePlugin.pollingObject.IsPollingRunning());
            Expect("ECHOPAC_ALIVE");
            // Id 3 goes with polling on; with polling off the same answers carry id 2.
            Expect("EPPCState,3,wakeup");
            Expect("EPPCOptions,3,CCIBundle");
            Expect("EPPCOptions,3,4DMVAssessment");
            Expect("EPPCOptions,3,4DRVFunction");

            // An empty message closes the workstation session: it answers sleep with id 0 and
            // stops polling.
            m_wrapper.ProcessMessage("");
            Expect("EPPCState,0,sleep");
            Assert.False(EPPCBridgePlugin.pollingObject.IsPollingRunning());

            m_wrapper.ProcessMessage(m_launchFile);
            Expect("EPPCState,3,wakeup");
            // TerminateEPPC stops polling as well.
            m_wrapper.ProcessMessage("TerminateEPPC");
            Assert.False(EPPCBridgePlugin.pollingObject.IsPollingRunning());
        }

        [Fact]
        public void SettingsTurnPollingOffAndSetTheTimeout()
        {
            m_wrapper.ProcessMessage("Version");
            Expect("****************    OpenTimeout = 00:00:30    *******************");
            // Mono's net.tcp can drop a message while another connection of the process still talks.
            Expect("SWVersion,0,7.1");

            WriteConfig("<add key=\"EchoPACPollingEnabled\" value=\"false\"/><add key=\"EchoPACConnectionTimeout\" value=\"5\"/>");
            var wrapper = new EchoPACWcfWrapper(answer => m_answers.Add(new string(answer)), "");
            wrapper.ProcessMessage(m_launchFile);
            // The timeout setting is in seconds: a value of 5 shows as 00:00:05, against the
            // default of 00:00:30.
            Expect("****************    OpenTimeout = 00:00:05    *******************");
            Expect("EPPCState,2,wakeup");
            Expect("EPPCOptions,2,CCIBundle");
            Assert.False(EPPCBridgePlugin.pollingObject.IsPollingRunning());
        }

        [Fact]
        public void WorkstationGoneIsReportedDown()
        {
            // A study that takes a second to load, polled every 200 ms: the polls meanwhile are
            // answered, so none of them, nor the first after the wakeup, reports the workstation down.
            m_workstation.Dispose();
            m_workstation = new EchoLoaderProcess("7.1 1000");
            WriteConfig("<add key=\"EchoPACNotRespondingInterval\" value=\"200\"/><add key=\"EchoPACWakeupTimeoutInterval\" value=\"5000\"/>");
            m_wrapper.ProcessMessage(m_launchFile);
            // Builds a check that fails the test on any ECHOPAC_DOWN seen while waiting for the
            // expected answer; poll answers carry id 888.
            Func<string, Func<string, bool>> upUntil = expected => answer => { Assert.NotEqual("ECHOPAC_DOWN", answer); return answer == expected; };
            Expect(upUntil("EPPCState,3,wakeup"), "wakeup");
            Expect(upUntil("SWVersion,888,7.1"), "a poll answered after the wakeup");
            Expect(upUntil("SWVersion,888,7.1"), "the next poll answered");

            m_workstation.Dispose();
            m_workstation = null;
            Expect("ECHOPAC_DOWN");
            // Polling ends on its own after the down report; up to fifty waits of 100 ms give it
            // five seconds.
            for (int i = 0; i < 50 && EPPCBridgePlugin.pollingObject.IsPollingRunning(); i++) System.Threading.Thread.Sleep(100);
            Assert.False(EPPCBridgePlugin.pollingObject.IsPollingRunning());
        }

        [Fact]
        public void FailedRequestsAreReportedToTheHost()
        {
            WriteConfig("<add key=\"EchoPACPollingEnabled\" value=\"false\"/>");
            var wrapper = new EchoPACWcfWrapper(answer => m_answers.Add(new string(answer)), "");
            // A launch file that does not exist is refused before anything is started.
            wrapper.ProcessMessage(m_launchFile + ".missing");
            Expect("Incorrect launchFile");
            wrapper.ProcessMessage(m_launchFile + ",eplt_EchoPAC_Base");
            Expect("Not Supported Launch Parameter/License Type : eplt_EchoPAC_Base");

            m_workstation.Dispose();
            m_workstation = null;
            wrapper.ProcessMessage("Version");
            // With the workstation gone the request fails, and the remaining answers must hold no
            // SWVersion reply.
            Expect(answer => answer.StartsWith("LS failed"), "LS failed ...");
            Assert.DoesNotContain(m_answers.ToArray(), a => a.StartsWith("SWVersion"));
        }
    }
}
