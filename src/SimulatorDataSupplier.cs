/*
 * Holds one radio per route and, on a timer, gives each a new signal, battery, working mode and
 * position, then stores the list as a JSON string that GetJsonData hands out. Ids run from 1 and
 * radio i-1 pairs with position supplier i-1, so both lists must stay in the same order. Updates
 * are chained so only one runs at a time.
 */
using RadioDataServer.DataModel;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RadioDataServer
{
    public interface ISimulatorDataSupplier
    {
        string GetJsonData();
    }

    public class SimulatorDataSupplier : ISimulatorDataSupplier
    {
        /// <summary>
        /// Base stations keep this value; random strengths for other radios stay below it.
        /// </summary>
        public const int MaxSignalStrength = 10;
        public const int MaxBatteryLevel = 100;

        private readonly List<Radio> _radios = new List<Radio>();
        private readonly Random _random = new Random();
        private string _jsonString;
        private int _updateNumber;
        private Task _updateTask = Task.CompletedTask;
        private List<IPositionSupplier> _positionDataSuppliers;
        private readonly IRoutesDataSupplier _routeDataSupplier;
        private Timer _timer;

        public SimulatorDataSupplier(IRoutesDataSupplier routeDataSupplier, int dataUpdateInterval)
        {
            _routeDataSupplier = routeDataSupplier;
            // Until the first update the snapshot is "[]"; with an interval of zero or less no
            // update runs and it stays so.
            _jsonString = JsonSerializer.Serialize(_radios);
            // Init leaves _updateNumber at 1, so the first update's working modes use count 1.
            Init();

            if (dataUpdateInterval > 0)
            {
                ScheduleDataUpdate(TimeSpan.FromSeconds(dataUpdateInterval));
            }
        }

        public string GetJsonData()
        {
            return _jsonString;
        }

        private void Init()
        {
            _positionDataSuppliers = _routeDataSupplier.GetPositionSuppliers();

            for (int i = 1; i <= _positionDataSuppliers.Count; i++)
            {
                Radio radio = Radio.CreateRadioWithInitialValues(i, _positionDataSuppliers[i-1].IsMobile());
                _radios.Add(radio);
            }

            _updateNumber++;
        }

        private void ScheduleDataUpdate(TimeSpan timeSpan)
        {
            // Keeping the timer in a field keeps it from being garbage collected. The first tick
            // is immediate; each tick chains UpdateData onto the previous task, so a slow update
            // delays the next instead of overlapping it.
            _timer = new Timer(
                callback: _ =>
                {
                    _updateTask = _updateTask.ContinueWith(t =>
                    {
                        UpdateData();
                    });
                },
                state: null,
                dueTime: TimeSpan.Zero,
                period: timeSpan);
        }

        /// <summary>
        /// Base stations keep their strength and battery; every radio gets a working mode and moves
        /// one step on its route.
        /// </summary>
        private void UpdateData()
        {
            var i = 0;
            foreach (Radio radio in _radios)
            {
                if (radio.Type != RadioType.BaseStation)
                {
                    radio.Strength = NextSignalStrength();
                    radio.BatteryLevel = NextBatteryLevel(radio.BatteryLevel);
                }

                radio.WorkingMode = NextWorkingMode(radio.Id);
                radio.Position = _positionDataSuppliers[i].GetPosition();
                i++;
            }

            // The field is replaced by a new string, so GetJsonData returns either the old or the
            // new snapshot whole.
            _jsonString = JsonSerializer.Serialize(_radios);
            _updateNumber++;
        }

        private int NextSignalStrength()
        {
            // A value from 0 to 9.
            return  _random.Next(MaxSignalStrength);
        }

        /// <summary>
        /// One chance in three of dropping by one; a drop at 0 wraps to full, so 1 goes to 0, then
        /// to 100.
        /// </summary>
        private int NextBatteryLevel(int batteryLevel)
        {
            if (_random.Next(3) != 0)
            {
                return batteryLevel;
            }

            if (batteryLevel == 0)
            {
                return MaxBatteryLevel;
            }

            return --batteryLevel;
        }

        private RadioWorkingMode NextWorkingMode(int radioId)
        {
            // _updateNumber is 1 on the first update and grows by one each update. Id 5 at count 1
            // gives 5, which is odd and divisible by 5, so Data. Even ids are always Idle.
            int modeIndex = radioId * _updateNumber;

            if (modeIndex % 2 != 0)
            {
                if (modeIndex % 5 != 0)
                {
                    return RadioWorkingMode.Voice;
                }

                return RadioWorkingMode.Data;
            }

            return RadioWorkingMode.Idle;
        }
    }
}
