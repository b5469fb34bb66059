using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using DorsaNex;
using Opc.Ua;
using Platform.Tests;
using UFUAModel;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The alarm source (DorsaNex SourceState) as the server program (JalvoVo) builds and drives it: its
    /// thresholds applied by JalvoVo, readings passed in through JalvoVo's alarm handler, condition
    /// methods called on its conditions, its events seen on the Server object and in the event log.
    /// JalvoVo's OnAlarmStateChanged adds each change to the source's pending alarm counts; while they
    /// are not back to zero it starts its system-tag timer, whose delay is a setting read under a
    /// hidden key, and the change stops there: the condition has taken it, but it is not reported,
    /// logged or saved. So an alarm coming on, acknowledged, shelved or disabled stops; going off,
    /// unshelved or enabled again (the counts back to zero), confirmed or commented runs to the end.
    /// </summary>
    public class SourceStateTests : IClassFixture<AlarmServers>
    {
        private readonly AlarmServers servers;

        public SourceStateTests(AlarmServers servers)
        {
            this.servers = servers;
        }

        private static bool On(AlarmConditionState condition, AlarmState flag) => (AlarmServer.Status(condition).state & flag) != 0;

        /// <summary>
        /// Waits until the condition has taken the alarm's latest change. The source's worker
        /// applies changes in passes that hold the source; a change made during a pass gets a pass
        /// of its own, while two changes in one pass are lost together when the first stops.
        /// </summary>
        private static void Taken(AlarmConditionState condition)
        {
            Assert.True(TestSupport.WaitFor(() => condition.Time.Value == AlarmServer.Status(condition).Time && condition.EnabledState.Id.Value == On(condition, AlarmState.Enabled), 5000));
        }

        [Fact]
        public void AReadingPastTheLimitRaisesTheAlarmWithItsSeverityAndOneBackClearsIt()
        {
            Assert.Throws<SettingsPropertyNotFoundException>(() => JalvoVo.Properties.Settings.Default.DelayUpdateSystemTags);
            AlarmServer server = servers.Start();
            var temperature = (ExclusiveLimitAlarmState)server.Add("Temperature", AlarmType.ExclusiveLevel, d => { d.EnableHighLimit = true; d.HighLimit = 80; });

            int mark = server.Mark();
            server.Read(temperature, 90);
            // The limit state is the last the condition takes before the stop.
            Assert.True(TestSupport.WaitFor(() => temperature.LimitState.CurrentState.Value?.Text == "High", 5000));
            Assert.True(temperature.ActiveState.Id.Value);
            Assert.Equal((ushort)EventSeverity.High, temperature.Severity.Value);
            Assert.False(temperature.AckedState.Id.Value);
            Assert.True(temperature.Retain.Value);

            // Back inside the limit: the counts are back to zero, so the clearing runs to the end;
            // the raise before it was never reported. It reaches the event log and says how long
            // the alarm was on.
            Thread.Sleep(50);
            server.Read(temperature, 50);
            Assert.NotNull(server.Event(mark, "Temperature", e => !AlarmServer.Active(e)));
            Assert.Null(server.Event(mark, "Temperature", AlarmServer.Active, 0));
            Assert.True(TestSupport.WaitFor(() => server.Logged("Temperature").Count == 1));
            Assert.True(XmlConvert.ToTimeSpan((string)server.Logged("Temperature")[0].Element("EventDuration")) >= TimeSpan.FromMilliseconds(50));
        }

        [Theory]
        [InlineData(AlarmType.Trip, TripCondition.GreaterThanOrEqual, new[] { 5d, 10d, 9d, 12d }, new[] { false, true, false, true })]
        [InlineData(AlarmType.Trip, TripCondition.NotEqual, new[] { 1d, 0d, 1d }, new[] { false, true, false })]
        [InlineData(AlarmType.ExclusiveDeviation, TripCondition.Equals, new[] { 20d, 22d, 40d, 41d }, new[] { true, false, true, false })]
        // 14 after 20 leaves the High deviation for the Low one: still active, a change of limit.
        [InlineData(AlarmType.NonExclusiveDeviation, TripCondition.Equals, new[] { 3d, 20d, 14d }, new[] { false, true, true })]
        public void TripAndDeviationConditionsFollowTheReadings(AlarmType type, TripCondition trip, double[] readings, bool[] active)
        {
            AlarmServer server = servers.Start();
            // Deviation: more than 5 up (High) or down (Low, -5) from the previous reading.
            AlarmConditionState pump = server.Add("Pump", type, d =>
            {
                d.ConditionType = trip;
                d.ActivationValue = type == AlarmType.Trip && trip == TripCondition.NotEqual ? 1 : 10;
                d.EnableHighLimit = d.EnableLowLimit = true;
                d.HighLimit = 5;
                d.LowLimit = -5;
                d.SupportAck = false;
            });
            Assert.IsType(type == AlarmType.Trip ? typeof(TripAlarmState)
                : type == AlarmType.ExclusiveDeviation ? typeof(ExclusiveDeviationAlarmState) : typeof(NonExclusiveDeviationAlarmState), pump);

            for (int i = 0; i < readings.Length; i++)
            {
                server.Read(pump, readings[i]);
                Assert.True(active[i] == On(pump, AlarmState.Active), "reading " + i);
            }
        }

        [Fact]
        public void AnOnDelayHoldsTheAlarmBackAndALimitLeftInsideItRaisesNothing()
        {
            AlarmServer server = servers.Start();
            Action<DorsaNexDefinition> delayed = d => { d.EnableHighLimit = true; d.HighLimit = 80; d.DelayTimeOn = TimeSpan.FromMilliseconds(400); };
            AlarmConditionState held = server.Add("Held", AlarmType.ExclusiveLevel, delayed);
            AlarmConditionState flicker = server.Add("Flicker", AlarmType.ExclusiveLevel, delayed);

            server.Read(held, 90);
            server.Read(flicker, 90);
            server.Read(flicker, 50);
            Assert.False(TestSupport.WaitFor(() => held.ActiveState.Id.Value, 200));
            Assert.True(TestSupport.WaitFor(() => held.ActiveState.Id.Value, 5000));
            Assert.False(flicker.ActiveState.Id.Value);
        }

        [Fact]
        public void AcknowledgeConfirmAndAddCommentGoThroughTheConditionMethods()
        {
            AlarmServer server = servers.Start();
            AlarmConditionState pressure = server.Add("Pressure", AlarmType.ExclusiveLevel, d => { d.EnableHighHighLimit = true; d.HighHighLimit = 100; });
            AlarmConditionState door = server.Add("Door", AlarmType.Trip, d => { d.ActivationValue = 1; d.SupportAck = false; d.SupportReset = true; });
            server.Read(pressure, 120);
            Assert.True(TestSupport.WaitFor(() => pressure.ActiveState.Id.Value, 5000));
            server.Read(door, 1);
            Assert.True(TestSupport.WaitFor(() => door.ActiveState.Id.Value, 5000));
            Assert.True(door.AckedState.Id.Value);
            Assert.False(door.ConfirmedState.Id.Value);

            int mark = server.Mark();
            Assert.True(ServiceResult.IsGood(server.Call(door.Confirm, door.NodeId, door.EventId.Value, new LocalizedText("reset"))));
            Assert.True(ServiceResult.IsGood(server.Call(pressure.AddComment, pressure.NodeId, pressure.EventId.Value, new LocalizedText("valve checked"))));
            Assert.NotNull(server.Event(mark, "Door", e => Equals(AlarmServer.Field(e, "ConfirmedState", "Id"), true)));
            Assert.NotNull(server.Event(mark, "Pressure", e => ((LocalizedText)AlarmServer.Field(e, "Comment"))?.Text == "valve checked"));
            // Both reach the event log with their comment and the user who made them.
            Assert.True(TestSupport.WaitFor(() => server.Logged("Door").Any(e => (string)e.Element("EventComment") == "reset" && (string)e.Element("UserName") == "operator")
                && server.Logged("Pressure").Any(e => (string)e.Element("EventComment") == "valve checked" && (string)e.Element("UserName") == "operator")));

            // Acknowledged (with the event id the comment left): a count change, which stops.
            Assert.True(ServiceResult.IsGood(server.Call(pressure.Acknowledge, pressure.NodeId, pressure.EventId.Value, new LocalizedText("seen"))));
            Assert.True(On(pressure, AlarmState.Acknowledged));
            Assert.Equal("seen", pressure.Comment.Value.Text);
        }

        [Theory]
        [InlineData("Acknowledge")]
        [InlineData("Confirm")]
        [InlineData("AddComment")]
        public void AMethodOnAnUnknownEventIdFails(string method)
        {
            AlarmServer server = servers.Start();
            // Unacknowledged, or (for Confirm) unconfirmed, so that the method reaches the alarm.
            AlarmConditionState pressure = server.Add("Pressure", AlarmType.ExclusiveLevel, d => { d.EnableHighHighLimit = true; d.HighHighLimit = 100; d.SupportAck = method != "Confirm"; d.SupportReset = true; });
            server.Read(pressure, 120);
            Assert.True(TestSupport.WaitFor(() => pressure.ActiveState.Id.Value, 5000));
            AlarmState before = AlarmServer.Status(pressure).state;

            MethodState target = method == "Acknowledge" ? pressure.Acknowledge : method == "Confirm" ? pressure.Confirm : pressure.AddComment;
            ServiceResult result = server.Call(target, pressure.NodeId, Guid.NewGuid().ToByteArray(), new LocalizedText("x"));
            Assert.Equal(StatusCodes.BadEventIdUnknown, result.Code);
            Assert.Equal(before, AlarmServer.Status(pressure).state);
        }

        [Fact]
        public void ShelveUnshelveDisableAndEnableGoThroughTheConditionMethods()
        {
            AlarmServer server = servers.Start();
            AlarmConditionState level = server.Add("Level", AlarmType.ExclusiveLevel, d => { d.EnableHighLimit = true; d.HighLimit = 80; });

            Assert.True(ServiceResult.IsGood(server.Call(level.ShelvingState.OneShotShelve, level.NodeId)));
            Assert.Equal("OneShotShelved", level.ShelvingState.CurrentState.Value.Text);
            Assert.True(On(level, AlarmState.Shelved));
            Taken(level);
            Assert.True(ServiceResult.IsGood(server.Call(level.ShelvingState.Unshelve, level.NodeId)));
            Assert.Equal("Unshelved", level.ShelvingState.CurrentState.Value.Text);
            Assert.False(On(level, AlarmState.Shelved));
            // The condition shows the alarm enabled once it has taken a change (Disable looks at it).
            Taken(level);

            Assert.True(ServiceResult.IsGood(server.Call(level.Disable, level.NodeId)));
            Assert.False(On(level, AlarmState.Enabled));
            // A disabled alarm does not look at readings.
            server.Read(level, 90);
            Assert.False(On(level, AlarmState.Active));

            Assert.True(ServiceResult.IsGood(server.Call(level.Enable, level.NodeId)));
            Assert.True(On(level, AlarmState.Enabled));
            server.Read(level, 91);
            Assert.True(On(level, AlarmState.Active));
        }

        /// <summary>
        /// The raise's own save comes after the stop; the comment that follows saves the alarm's
        /// state, which a server started again on the project restores (its own count change
        /// stops again, once the condition has taken the state).
        /// </summary>
        [Fact]
        public void AlarmStateIsRestoredAfterARestart()
        {
            AlarmServer before = servers.Start();
            AlarmConditionState temperature = before.Add("Temperature", AlarmType.ExclusiveLevel, d => { d.EnableHighLimit = true; d.HighLimit = 80; });
            before.Read(temperature, 95);
            Assert.True(TestSupport.WaitFor(() => temperature.ActiveState.Id.Value, 5000));
            Assert.True(ServiceResult.IsGood(before.Call(temperature.AddComment, temperature.NodeId, temperature.EventId.Value, new LocalizedText("noted"))));
            // The state is saved a moment after the change, in the alarm's store beside the database.
            string store = Path.Combine(before.Folder, "Alarms", AlarmServer.Status(temperature).Name + ".xml");
            Assert.True(TestSupport.WaitFor(() => File.Exists(store) && File.ReadAllText(store).Contains("noted")));

            AlarmServer after = servers.Start(before.Folder);
            temperature = after.Apply("Temperature");
            Assert.True(temperature.ActiveState.Id.Value);
            Assert.False(temperature.AckedState.Id.Value);
            Assert.True(temperature.Retain.Value);
            Assert.Equal(95d, AlarmServer.Status(temperature).lastValue);
            // Still active: a normal reading clears it.
            after.Read(temperature, 20);
            Assert.False(On(temperature, AlarmState.Active));
        }

        [Fact]
        public void ConditionRefreshSendsTheActiveConditions()
        {
            AlarmServer server = servers.Start();
            server.Add("Temperature", AlarmType.ExclusiveLevel, d => { d.EnableHighLimit = true; d.HighLimit = 80; });
            var pressure = (NonExclusiveLimitAlarmState)server.Add("Pressure", AlarmType.NonExclusiveLevel, d => { d.EnableHighHighLimit = true; d.HighHighLimit = 100; });
            server.Read(pressure, 150);
            Assert.True(TestSupport.WaitFor(() => pressure.HighState.Id.Value, 5000));

            // As the node manager refreshes an event item on the source.
            var events = new List<IFilterTarget>();
            server.Source.ConditionRefresh(server.Context, events, true);
            Assert.Equal(new[] { "Pressure" }, events.Select(e => (string)AlarmServer.Field(e, "ConditionName")));
            Assert.Equal(true, AlarmServer.Field(events[0], "HighHighState", "Id"));
        }
    }
}
