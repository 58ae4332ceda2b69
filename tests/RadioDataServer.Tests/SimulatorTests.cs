/*
 * Tests the radio simulator from route files to HTTP. Route JSON files feed RoutesDataSupplier,
 * whose position suppliers drive SimulatorDataSupplier, whose JSON snapshot WebServer serves. The
 * helpers build temporary route directories and poll the simulator, because its first non-empty
 * snapshot appears only some time after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RadioDataServer.DataModel;
using Xunit;

namespace RadioDataServer.Tests
{
    public class SimulatorTests
    {
        /// <summary>
        /// Three-point route; the simulator tests expect radios built from it to start at its first
        /// point, Lat "1".
        /// </summary>
        private const string Route = "[{\"Lat\":\"1\",\"Lon\":\"10\"},{\"Lat\":\"2\",\"Lon\":\"20\"},{\"Lat\":\"3\",\"Lon\":\"30\"}]";
        private const string OtherRoute = "[{\"Lat\":\"4\",\"Lon\":\"40\"},{\"Lat\":\"5\",\"Lon\":\"50\"}]";
        /// <summary>
        /// A single-point file, which the update test expects to become the one base station at Lat
        /// "9".
        /// </summary>
        private const string BaseStation = "[{\"Lat\":\"9\",\"Lon\":\"90\"}]";

        private static RoutesDataSupplier RoutesIn(params string[] files)
        {
            // Each call gets a fresh temporary directory, so tests never see each other's route
            // files.
            var directory = Directory.CreateTempSubdirectory().FullName;
            for (var i = 0; i < files.Length; i++)
            {
                File.WriteAllText(Path.Combine(directory, $"route{i}.json"), files[i]);
            }

            return new RoutesDataSupplier { RouteFilesDirectory = directory };
        }

        private static string WaitForFirstUpdate(SimulatorDataSupplier simulator)
        {
            var json = simulator.GetJsonData();
            // Polls at most 500 times, 10 ms apart, so about five seconds. If nothing arrives it
            // returns "[]" and the caller's assertions fail.
            for (var i = 0; json == "[]" && i < 500; i++)
            {
                Thread.Sleep(10);
                json = simulator.GetJsonData();
            }

            return json;
        }

        [Fact]
        public async Task ServesShippedRadiosWithOneErrorInThirtyRequests()
        {
            var routes = new RoutesDataSupplier();
            // The default RoutesDataSupplier directory must hold exactly four route files, and
            // every successful response must contain one radio per file.
            var routeFiles = Directory.GetFiles(routes.RouteFilesDirectory).Length;
            Assert.Equal(4, routeFiles);
            var simulator = new SimulatorDataSupplier(routes, 5);
            WaitForFirstUpdate(simulator);
            const string url = "http://localhost:18080/radios/";
            var server = new WebServer(request => simulator.GetJsonData(), url);
            server.Run();
            try
            {
                using var client = new HttpClient();
                var errors = 0;
                // Across 30 requests the server must return exactly one 500 response whose body
                // carries the intentional error text. Every other response must deserialize to the
                // full radio list.
                for (var i = 0; i < 30; i++)
                {
                    var response = await client.GetAsync(url);
                    var body = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        errors++;
                        Assert.Contains("intentionally thrown error", body);
                    }
                    else
                    {
                        Assert.Equal(routeFiles, JsonSerializer.Deserialize<List<Radio>>(body).Count);
                    }
                }

                Assert.Equal(1, errors);
            }
            finally
            {
                // Stopping in finally frees port 18080 even when an assertion throws.
                server.Stop();
            }
        }

        [Fact]
        public void LoadsOneSupplierPerReadableRouteFile()
        {
            // The unparsable third file yields no supplier. Of the two loaded suppliers, exactly
            // one must report itself mobile.
            var suppliers = RoutesIn(Route, BaseStation, "not json").GetPositionSuppliers();

            Assert.Equal(2, suppliers.Count);
            Assert.Equal(1, suppliers.Count(s => s.IsMobile()));
        }

        [Fact]
        public void WalksTheRouteBackAndForth()
        {
            var points = Enumerable.Range(0, 3).Select(i => new Point { Lat = i.ToString(), Lon = i.ToString() }).ToList();
            var supplier = new PositionSupplier(points);

            var walk = Enumerable.Range(0, 8).Select(_ => int.Parse(supplier.GetPosition().Lat));

            // Walking points 0,1,2 repeats each end once when turning around: 0,1,2 then 2,1,0
            // then 0,1 again.
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 0, 0, 1 }, walk);
        }

        [Fact]
        public void UpdatesRadiosOnlyWhenAnIntervalIsSet()
        {
            // An interval of 0 must never fill the snapshot, even after 200 ms.
            var idle = new SimulatorDataSupplier(RoutesIn(Route), 0);
            Thread.Sleep(200);
            Assert.Equal("[]", idle.GetJsonData());

            // Six files, where the empty array "[]" adds no radio, so five radios are expected.
            var simulator = new SimulatorDataSupplier(RoutesIn(Route, OtherRoute, BaseStation, Route, OtherRoute, "[]"), 1);
            var radios = JsonSerializer.Deserialize<List<Radio>>(WaitForFirstUpdate(simulator));

            Assert.Equal(5, radios.Count);
            foreach (var radio in radios)
            {
                // Id 5 must be Data. Otherwise odd ids are Voice and even ids Idle; for example id
                // 3 is Voice and id 4 is Idle.
                var expectedMode = radio.Id == 5 ? RadioWorkingMode.Data : radio.Id % 2 == 1 ? RadioWorkingMode.Voice : RadioWorkingMode.Idle;
                Assert.Equal(expectedMode, radio.WorkingMode);
                if (radio.Type == RadioType.BaseStation)
                {
                    // A base station has fixed strength 10 and battery 100. Mobile radios vary
                    // strength between 0 and 9.
                    Assert.Equal((10, 100), (radio.Strength, radio.BatteryLevel));
                    Assert.Equal("9", radio.Position.Lat);
                }
                else
                {
                    Assert.InRange(radio.Strength, 0, 9);
                    Assert.Contains(radio.Position.Lat, new[] { "1", "4" });
                }
            }

            Assert.Single(radios, r => r.Type == RadioType.BaseStation);
        }

        [Fact]
        public void CreatesRadiosWithInitialValuesByIdAndMobility()
        {
            // Ids 1 and 2 map to Portable and id 3 to Car. The serial ends with the id padded to
            // five digits, as in 00003.
            var mobile = Enumerable.Range(1, 3).Select(id => Radio.CreateRadioWithInitialValues(id, true)).ToList();
            var fixedRadio = Radio.CreateRadioWithInitialValues(3, false);

            Assert.Equal(new[] { RadioType.Portable, RadioType.Portable, RadioType.Car }, mobile.Select(r => r.Type));
            Assert.Equal("KR 3", mobile[2].Name);
            Assert.Matches(new Regex(@"^\d{4}-\d{4}-\d{4}-00003$"), mobile[2].SerialNumber);
            Assert.All(mobile, r => Assert.Equal(3, r.Strength));
            Assert.All(mobile, r => Assert.InRange(r.BatteryLevel, 0, 99));
            // Id 3 becomes a BaseStation with strength 10 and battery 100 when created non-mobile.
            Assert.Equal((RadioType.BaseStation, 10, 100), (fixedRadio.Type, fixedRadio.Strength, fixedRadio.BatteryLevel));
        }
    }
}
