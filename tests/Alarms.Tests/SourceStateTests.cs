using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DorsaNex;
using Opc.Ua;
using UFUAModel;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The alarm source (059 SourceState) driven as the server (062) drives it: thresholds
    /// registered and loaded, readings passed in, condition methods called on its conditions.
    /// </summary>
    public class SourceStateTests
    {
        [Fact]
        public void AReadingPastTheLimitRaisesTheAlarmWithItsSeverityAndOneBackClearsIt()
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus temperature = AlarmSource.Threshold("Temperature", AlarmType.ExclusiveLevel);
                temperature.Limits[1] = 80;
                line.Add(temperature);

                int mark = line.Mark();
                Assert.True(line.Read(temperature, 90));
                IFilterTarget raised = line.Event(mark, "Temperature", AlarmSource.Active);
                Assert.NotNull(raised);
                Assert.Equal((ushort)EventSeverity.High, AlarmSource.Field(raised, "Severity"));
                Assert.Equal("High", ((LocalizedText)AlarmSource.Field(raised, "LimitState", "CurrentState")).Text);
                Assert.Equal(false, AlarmSource.Field(raised, "AckedState", "Id"));
                Assert.Equal(true, AlarmSource.Field(raised, "Retain"));

                Thread.Sleep(50);
                mark = line.Mark();
                Assert.True(line.Read(temperature, 50));
                IFilterTarget cleared = line.Event(mark, "Temperature", e => !AlarmSource.Active(e));
                Assert.NotNull(cleared);
                Assert.Null(AlarmSource.Field(cleared, "LimitState", "CurrentState"));

                // Both changes go to the event log; the clearing one says how long the alarm was on.
                lock (line.Logged)
                {
                    Assert.Equal(2, line.Logged.Count);
                    Assert.True(line.Logged[1].Duration >= TimeSpan.FromMilliseconds(50));
                }
                // A reading that changes nothing raises nothing.
                Assert.False(line.Read(temperature, 40));
            }
        }

        [Theory]
        [InlineData(AlarmType.Trip, TripCondition.GreaterThanOrEqual, new[] { 5d, 10d, 9d, 12d }, new[] { false, true, false, true }, 3)]
        [InlineData(AlarmType.Trip, TripCondition.NotEqual, new[] { 1d, 0d, 1d }, new[] { false, true, false }, 2)]
        [InlineData(AlarmType.ExclusiveDeviation, TripCondition.Equals, new[] { 20d, 22d, 40d, 41d }, new[] { true, false, true, false }, 4)]
        // 14 after 20 leaves the High deviation for the Low one: still active, a change of limit.
        [InlineData(AlarmType.NonExclusiveDeviation, TripCondition.Equals, new[] { 3d, 20d, 14d }, new[] { false, true, true }, 2)]
        public void TripAndDeviationConditionsFollowTheReadings(AlarmType type, TripCondition trip, double[] readings, bool[] active, int changes)
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus alarm = AlarmSource.Threshold("Pump", type);
                alarm.TripCondition = trip;
                alarm.ActivationValue = type == AlarmType.Trip && trip == TripCondition.NotEqual ? 1 : 10;
                // Deviation: more than 5 up (High) or down (Low, -5) from the previous reading.
                alarm.Limits[1] = 5;
                alarm.Limits[2] = -5;
                alarm.ExceptionDeviationFormat = ExceptionDeviationFormat.AbsoluteValue;
                alarm.SupportAck = false;
                AlarmConditionState condition = line.Add(alarm);
                Assert.IsType(type == AlarmType.Trip ? typeof(TripAlarmState)
                    : type == AlarmType.ExclusiveDeviation ? typeof(ExclusiveDeviationAlarmState) : typeof(NonExclusiveDeviationAlarmState), condition);

                for (int i = 0; i < readings.Length; i++)
                {
                    line.Read(alarm, readings[i]);
                    Assert.True(active[i] == ((alarm.state & AlarmState.Active) != 0), "reading " + i);
                }
                // Each change reaches the event log.
                Assert.Equal(changes, line.WaitLogged(changes));
            }
        }

        [Fact]
        public void AnOnDelayHoldsTheAlarmBackAndALimitLeftInsideItRaisesNothing()
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus held = AlarmSource.Threshold("Held", AlarmType.ExclusiveLevel);
                held.Limits[1] = 80;
                held.DelayTimeOn = 400;
                AlarmStatus flicker = AlarmSource.Threshold("Flicker", AlarmType.ExclusiveLevel);
                flicker.Limits[1] = 80;
                flicker.DelayTimeOn = 400;
                line.Add(held);
                line.Add(flicker);

                int mark = line.Mark();
                Assert.False(line.Read(held, 90));
                Assert.False(line.Read(flicker, 90));
                Assert.False(line.Read(flicker, 50));
                Assert.Null(line.Event(mark, "Held", AlarmSource.Active, 200));
                Assert.NotNull(line.Event(mark, "Held", AlarmSource.Active));
                Assert.Null(line.Event(mark, "Flicker", AlarmSource.Active, 300));
            }
        }

        [Fact]
        public void AcknowledgeConfirmAndAddCommentGoThroughTheConditionMethods()
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus pressure = AlarmSource.Threshold("Pressure", AlarmType.ExclusiveLevel);
                pressure.Limits[0] = 100;
                AlarmStatus door = AlarmSource.Threshold("Door", AlarmType.Trip);
                door.TripCondition = TripCondition.Equals;
                door.ActivationValue = 1;
                door.SupportAck = false;
                door.SupportReset = true;
                AlarmConditionState pressureCondition = line.Add(pressure);
                AlarmConditionState doorCondition = line.Add(door);

                int mark = line.Mark();
                line.Read(pressure, 120);
                line.Read(door, 1);
                byte[] pressureEvent = (byte[])AlarmSource.Field(line.Event(mark, "Pressure", AlarmSource.Active), "EventId");
                IFilterTarget doorRaised = line.Event(mark, "Door", AlarmSource.Active);
                Assert.Equal(true, AlarmSource.Field(doorRaised, "AckedState", "Id"));
                Assert.Equal(false, AlarmSource.Field(doorRaised, "ConfirmedState", "Id"));

                mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(pressureCondition.Acknowledge, pressureCondition.NodeId, pressureEvent, new LocalizedText("seen"))));
                IFilterTarget acked = line.Event(mark, "Pressure", e => Equals(AlarmSource.Field(e, "AckedState", "Id"), true));
                Assert.Equal("seen", ((LocalizedText)AlarmSource.Field(acked, "Comment")).Text);
                Assert.True(AlarmSource.Active(acked));

                mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(doorCondition.Confirm, doorCondition.NodeId, AlarmSource.Field(doorRaised, "EventId"), new LocalizedText("reset"))));
                Assert.NotNull(line.Event(mark, "Door", e => Equals(AlarmSource.Field(e, "ConfirmedState", "Id"), true)));

                mark = line.Mark();
                byte[] latest = (byte[])AlarmSource.Field(acked, "EventId");
                Assert.True(ServiceResult.IsGood(line.Call(pressureCondition.AddComment, pressureCondition.NodeId, latest, new LocalizedText("valve checked"))));
                Assert.NotNull(line.Event(mark, "Pressure", e => ((LocalizedText)AlarmSource.Field(e, "Comment"))?.Text == "valve checked"));

                // Each action reaches the event log with its comment and the user who made it.
                lock (line.Logged)
                {
                    UpdatedStatusEventArgs[] actions = line.Logged.Where(l => l.EventComment != null).ToArray();
                    Assert.Equal(new[] { "seen", "reset", "valve checked" }, actions.Select(a => a.EventComment));
                    Assert.All(actions, a => Assert.Equal("operator", a.EventUserName));
                }
            }
        }

        [Theory]
        [InlineData("Acknowledge")]
        [InlineData("Confirm")]
        [InlineData("AddComment")]
        public void AMethodOnAnUnknownEventIdFails(string method)
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus pressure = AlarmSource.Threshold("Pressure", AlarmType.ExclusiveLevel);
                pressure.Limits[0] = 100;
                // Unacknowledged, or (for Confirm) unconfirmed, so that the method reaches the alarm.
                pressure.SupportAck = method != "Confirm";
                pressure.SupportReset = true;
                AlarmConditionState condition = line.Add(pressure);
                int mark = line.Mark();
                line.Read(pressure, 120);
                Assert.NotNull(line.Event(mark, "Pressure", AlarmSource.Active));
                AlarmState before = pressure.state;

                MethodState target = method == "Acknowledge" ? condition.Acknowledge : method == "Confirm" ? condition.Confirm : condition.AddComment;
                ServiceResult result = line.Call(target, condition.NodeId, Guid.NewGuid().ToByteArray(), new LocalizedText("x"));
                Assert.Equal(StatusCodes.BadEventIdUnknown, result.Code);
                Assert.Equal(before, pressure.state);
            }
        }

        [Fact]
        public void ShelveUnshelveDisableAndEnableGoThroughTheConditionMethods()
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus level = AlarmSource.Threshold("Level", AlarmType.ExclusiveLevel);
                level.Limits[1] = 80;
                AlarmConditionState condition = line.Add(level);

                int mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(condition.ShelvingState.OneShotShelve, condition.NodeId)));
                Assert.NotNull(line.Event(mark, "Level", e => ((LocalizedText)AlarmSource.Field(e, "ShelvingState", "CurrentState"))?.Text == "OneShotShelved"));
                Assert.True((level.state & AlarmState.Shelved) != 0);

                mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(condition.ShelvingState.Unshelve, condition.NodeId)));
                Assert.NotNull(line.Event(mark, "Level", e => ((LocalizedText)AlarmSource.Field(e, "ShelvingState", "CurrentState"))?.Text == "Unshelved"));
                Assert.True((level.state & AlarmState.Shelved) == 0);

                mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(condition.Disable, condition.NodeId)));
                Assert.NotNull(line.Event(mark, "Level", e => Equals(AlarmSource.Field(e, "EnabledState", "Id"), false)));
                // A disabled alarm does not look at readings.
                Assert.False(line.Read(level, 90));
                Assert.True((level.state & AlarmState.Active) == 0);

                mark = line.Mark();
                Assert.True(ServiceResult.IsGood(line.Call(condition.Enable, condition.NodeId)));
                Assert.NotNull(line.Event(mark, "Level", e => Equals(AlarmSource.Field(e, "EnabledState", "Id"), true)));
                Assert.True(line.Read(level, 90));
            }
        }

        [Fact]
        public void AlarmStateIsRestoredAfterARestart()
        {
            string folder;
            using (var before = new AlarmSource())
            {
                folder = before.Folder;
                AlarmStatus temperature = AlarmSource.Threshold("Temperature", AlarmType.ExclusiveLevel);
                temperature.Limits[1] = 80;
                before.Add(temperature);
                int mark = before.Mark();
                before.Read(temperature, 95);
                Assert.NotNull(before.Event(mark, "Temperature", AlarmSource.Active));
                // The state is saved a moment after the change.
                string store = Path.Combine(folder, "Alarms", "Temperature.xml");
                DateTime until = DateTime.UtcNow.AddSeconds(10);
                while (!(File.Exists(store) && File.ReadAllText(store).Contains("Line1/Temperature")) && DateTime.UtcNow < until)
                    Thread.Sleep(50);
                Thread.Sleep(200);
            }

            using (var after = new AlarmSource(folder))
            {
                AlarmStatus temperature = AlarmSource.Threshold("Temperature", AlarmType.ExclusiveLevel);
                temperature.Limits[1] = 80;
                AlarmConditionState condition = after.Add(temperature);
                Assert.True(condition.ActiveState.Id.Value);
                Assert.False(condition.AckedState.Id.Value);
                Assert.True(condition.Retain.Value);
                Assert.Equal(95d, temperature.lastValue);
                // Still active: the same reading raises nothing new; a normal one clears it.
                Assert.False(after.Read(temperature, 95));
                Assert.True(after.Read(temperature, 20));
            }
        }

        [Fact]
        public void ConditionRefreshSendsTheActiveConditions()
        {
            using (var line = new AlarmSource())
            {
                AlarmStatus temperature = AlarmSource.Threshold("Temperature", AlarmType.ExclusiveLevel);
                temperature.Limits[1] = 80;
                AlarmStatus pressure = AlarmSource.Threshold("Pressure", AlarmType.NonExclusiveLevel);
                pressure.Limits[0] = 100;
                line.Add(temperature);
                line.Add(pressure);
                int mark = line.Mark();
                line.Read(pressure, 150);
                line.Read(temperature, 20);
                Assert.NotNull(line.Event(mark, "Pressure", AlarmSource.Active));

                var events = new List<IFilterTarget>();
                line.Source.ConditionRefresh(line.Context, events, true);
                Assert.Equal(new[] { "Pressure" }, events.Select(e => (string)AlarmSource.Field(e, "ConditionName")));
                Assert.Equal(true, AlarmSource.Field(events[0], "HighHighState", "Id"));
                Assert.Equal(true, AlarmSource.Field(events[0], "HighState", "Id"));
            }
        }
    }
}
