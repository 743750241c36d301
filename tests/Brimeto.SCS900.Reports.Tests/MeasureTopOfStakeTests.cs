/*
 * Tests the measure-top-of-stake workflow. The top position comes from the receiver, an instrument
 * shot or a robotic receiver's static position, and is checked against the ground and the stake
 * length. On ok it is stored under the stake top key, and the typed pole height is saved as a
 * setting. HostWorkflowsAsked lists the host workflows requested, in order, which tells the
 * measure modes apart. Failed or refused measurements leave the top unset and keep the report
 * screen open.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Xunit;

namespace Brimeto.SCS900.Reports.Tests
{
    public class MeasureTopOfStakeTests
    {
        // test job: previous pole height 2.000, base 100.000, stake 0.300 + 0.200, receiver at z 101.000 (static 101.100)
        const string Top = GeneralArgConsts.STAKE_MORPHED_TOP;
        const string Instrument = "Instrument.Connected = true";

        /// <summary>
        /// Collects each bracketed name printed before "host workflow"; for example,
        /// "[measureInstrument] host workflow" gives measureInstrument.
        /// </summary>
        static string[] HostWorkflowsAsked(TestHost host) =>
            Regex.Matches(host.Screen, @"\[(\w+)\] host workflow").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ReceiverPositionCorrectedForTheChangedPoleHeightIsStoredOnOk()
        {
            var host = new TestHost("MeasureTopOfStakeReport");

            // Changing the pole height from 2.000 to 1.800 raises the top by the difference:
            // 101.000 + 2.000 - 1.800 = 101.200.
            Assert.True(host.Run("type 2 1.800", "ok"));

            Assert.Contains("Antenna height: 2.000 m", host.Screen);
            Assert.Empty(HostWorkflowsAsked(host));
            Assert.Equal(101.2, (double)host.Data(Top), 6);
            Assert.Equal(1.8, StakeoutSettingArgs.TopOfStakePoleHt.DoubleValue, 6);
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("0")]
        public void PoleHeightThatIsNotAPositiveNumberIsRefusedAndTheScreenStays(string height)
        {
            var host = new TestHost("MeasureTopOfStakeReport");

            // The refused ok leaves the screen up, so the run is expected to end unfinished.
            Assert.False(host.Run("type 2 " + height, "ok"));

            Assert.Contains("ok: Measure  cancel: Cancel > ok\n[message] Not a valid value\n== Measure top stake report", host.Screen.Replace("\r", ""));
            Assert.Null(host.Data(Top));
            // The stored pole height keeps its previous 2.000.
            Assert.Equal(2.0, StakeoutSettingArgs.TopOfStakePoleHt.DoubleValue, 6);
        }

        /// <summary>
        /// Top = z + 2.000 - pole height, compared with base 100.000 and stake top 100.500. 99.900
        /// and 100.000 are not above ground, and 100.300 with pole 2.500 gives 99.800. 100.400 is
        /// above ground but short of 100.500.
        /// </summary>
        [Theory]
        [InlineData("99.900", "2.000", "You must measure above ground")]
        [InlineData("100.000", "2.000", "You must measure above ground")]
        [InlineData("100.300", "2.500", "You must measure above ground")]
        [InlineData("100.400", "2.000", "Stake too short")]
        public void TopBelowGroundOrShorterThanTheStakeIsRefused(string z, string poleHeight, string error)
        {
            var host = new TestHost("MeasureTopOfStakeReport", "Gnss.Position = 60.000,60.000," + z);

            Assert.False(host.Run("type 2 " + poleHeight, "ok"));

            Assert.Contains("[message] " + error + "\n== Measure top stake report", host.Screen.Replace("\r", ""));
            Assert.Null(host.Data(Top));
        }

        [Fact]
        public void TopExactlyAsLongAsTheStakeIsAccepted()
        {
            // 100.500 equals the base plus 0.300 and 0.200, so a top exactly at the stake length
            // passes.
            var host = new TestHost("MeasureTopOfStakeReport", "Gnss.Position = 60.000,60.000,100.500");

            Assert.True(host.Run("ok"));

            Assert.Equal(100.5, (double)host.Data(Top), 6);
        }

        // station 0,0,100; shot 45 deg, 80 deg from the zenith, 10 m: z = 100 + 10 cos 80 = 101.736 (the receiver's 101.000 is not used)
        [Theory]
        [InlineData("ANGULAR", "connectTheodoliteInstrument stepMeasure")]
        [InlineData("STANDARD", "measureInstrument")]
        public void InstrumentMeasuresTheTopFromItsShot(string mode, string asked)
        {
            var host = new TestHost("MeasureTopOfStakeReport", Instrument, "MeasureMode = " + mode, "Instrument.Shot = 45,80,10");

            // The two "yes" lines answer the host prompts: ANGULAR asks to connect a theodolite
            // and then to step a measurement, while STANDARD asks one workflow.
            Assert.True(host.Run("ok", "yes", "yes"));

            Assert.Equal(asked.Split(' '), HostWorkflowsAsked(host));
            Assert.Equal(100 + 10 * System.Math.Cos(80 * System.Math.PI / 180), (double)host.Data(Top), 6);
        }

        [Theory]
        [InlineData("TCOS_ROBOTIC|ConnectGPS.DataLoggingEnabled = true", "LogDataBaseFiles SetDatabaseReportCMD")]
        [InlineData("TCOS_ROBOTIC|ConnectGPS.DataLoggingEnabled = false", "SetDatabaseReportCMD")]
        public void RoboticReceiverLogsAndReportsThenUsesTheStaticPosition(string settings, string asked)
        {
            // Settings are split at '|' so one inline value carries two setting lines.
            var host = new TestHost("MeasureTopOfStakeReport", ("MeasureMode = " + settings).Split('|'));

            Assert.True(host.Run("ok", "yes", "yes"));

            Assert.Equal(asked.Split(' '), HostWorkflowsAsked(host));
            // The robotic mode stores the static height 101.100, not the receiver's 101.000.
            Assert.Equal(101.1, (double)host.Data(Top), 6);
        }

        /// <summary>
        /// Each case stops the measurement: a "no" at a host prompt, a zero-distance shot, a
        /// disconnected receiver or an empty position.
        /// </summary>
        [Theory]
        [InlineData("MeasureMode = ANGULAR|" + Instrument, "no")]
        [InlineData("MeasureMode = ANGULAR|" + Instrument, "yes|no")]
        [InlineData("MeasureMode = STANDARD|" + Instrument, "no")]
        [InlineData("MeasureMode = ANGULAR|" + Instrument + "|Instrument.Shot = 45,80,0", "yes|yes")]
        [InlineData("MeasureMode = STANDARD|" + Instrument + "|Instrument.Shot = 45,80,0", "yes")]
        [InlineData("MeasureMode = TCOS_ROBOTIC|ConnectGPS.DataLoggingEnabled = true", "no")]
        [InlineData("MeasureMode = TCOS_ROBOTIC|ConnectGPS.DataLoggingEnabled = true", "yes|no")]
        [InlineData("Gnss.Connected = false", "")]
        [InlineData("Gnss.Position = ", "")]
        public void MeasurementNotTakenGivesTheFailedToTakeMeasurementError(string settings, string answers)
        {
            var host = new TestHost("MeasureTopOfStakeReport", settings.Split('|'));

            // The answers follow ok; an empty answers string still adds one empty line.
            Assert.False(host.Run(new[] { "ok" }.Concat(answers.Split('|')).ToArray()));

            Assert.Contains("[message] Failed to take measurement\n== Measure top stake report", host.Screen.Replace("\r", ""));
            Assert.Null(host.Data(Top));
        }

        [Theory]
        [InlineData(true, true, false, true)]
        [InlineData(true, true, true, false)]
        [InlineData(true, false, false, false)]
        [InlineData(false, true, false, false)]
        public void RightFunctionKeyOpensStatusAndControlOnlyWithAConnectedSSeriesInstrumentWhoseLinkHolds(
            bool connected, bool sSeries, bool linkLost, bool asks)
        {
            var host = new TestHost("MeasureTopOfStakeReport", "Instrument.Connected = " + connected,
                "Instrument.SSeries = " + sSeries, "Instrument.LinkLost = " + linkLost);

            Assert.False(host.Run("fn", "yes", "cancel"));

            // Status and control is asked for only when the instrument is connected, S-series and
            // its link holds; the other three cases ask nothing.
            Assert.Equal(asks ? new[] { "WF_STATUS_AND_CONTROL" } : new string[0], HostWorkflowsAsked(host));
            Assert.Null(host.Data(Top));
        }
    }
}
