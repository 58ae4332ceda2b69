/*
 * Models one simulated radio in the shape it is serialized to JSON, and builds new radios with
 * starting values, a random serial number and a type taken from the id. Type and working mode are
 * written as enum names, not numbers.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace RadioDataServer.DataModel
{
    public class Radio
    {
        /// <summary>
        /// Shared by every radio created, for serial digits and starting battery levels.
        /// </summary>
        private static readonly Random Random = new Random();

        public int Id { get; set; }
        public string Name { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RadioType Type { get; set; }
        public string SerialNumber { get; set; }
        public int Strength { get; set; }
        /// <summary>
        /// Used only when a radio is built directly; the factory sets its own value.
        /// </summary>
        public int BatteryLevel { get; set; } = SimulatorDataSupplier.MaxBatteryLevel;
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RadioWorkingMode WorkingMode { get; set; }
        public Point Position { get; set; }

        /// <summary>
        /// Mobile radios start at strength 3 with a random battery of 0 to 99; others start at both
        /// maxima. Position stays null until first set.
        /// </summary>
        public static Radio CreateRadioWithInitialValues(int id, bool isMobile)
        {
            return new Radio
            {
                Id = id,
                SerialNumber = GenerateSerialNumber(id),
                Type = CalculateRadioType(id, isMobile),
                Name = $"KR {id}",
                Strength = isMobile ? 3 : SimulatorDataSupplier.MaxSignalStrength,
                BatteryLevel = isMobile ? Random.Next(0, SimulatorDataSupplier.MaxBatteryLevel) : SimulatorDataSupplier.MaxBatteryLevel,
                WorkingMode = RadioWorkingMode.Idle,
            };

        }

        /// <summary>
        /// Among mobile radios every third id is a car: id 6 gives Car, id 7 gives Portable.
        /// </summary>
        private static RadioType CalculateRadioType(int id, bool isMobile)
        {
            if (!isMobile)
            {
                return RadioType.BaseStation;
            }

            if (id % 3 != 0)
            {
                return RadioType.Portable;
            }

            return RadioType.Car;
        }

        /// <summary>
        /// Three random groups padded to four digits, then the id padded to five, so id 7 gives a
        /// serial ending in "-00007".
        /// </summary>
        private static string GenerateSerialNumber(int id)
        {
            var maxRandomNumber = 9999;

            Func<string> getRandomFourDigitsNumber = () => string.Format("{0:D4}", Random.Next(maxRandomNumber));
            var sb = new StringBuilder();
            sb.Append(getRandomFourDigitsNumber() + "-");
            sb.Append(getRandomFourDigitsNumber() + "-");
            sb.Append(getRandomFourDigitsNumber() + "-");
            sb.Append($"{id:D5}");
            return sb.ToString();
        }
    }
}
