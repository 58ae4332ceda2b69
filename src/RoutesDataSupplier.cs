/*
 * Loads route files from a directory and turns each readable, non-empty one into a position
 * supplier. The order of the returned list later decides which radio id follows which route.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using RadioDataServer.DataModel;

namespace RadioDataServer
{
    public interface IRoutesDataSupplier
    {
        List<IPositionSupplier> GetPositionSuppliers();

        /// <summary>
        /// Read on each call to GetPositionSuppliers, so it can be changed before that call.
        /// </summary>
        string RouteFilesDirectory { get; set; }
    }

    public class RoutesDataSupplier : IRoutesDataSupplier
    {
        public List<IPositionSupplier> GetPositionSuppliers()
        {
           return GetRoutes(RouteFilesDirectory);
        }

        /// <summary>
        /// Defaults to Resources/route beside the running assembly.
        /// </summary>
        public string RouteFilesDirectory { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "route");

        /// <summary>
        /// Only files directly in the directory are read, in the order Directory.GetFiles returns
        /// them. A missing directory throws from GetFiles, outside the per-file catch, so no list
        /// is returned.
        /// </summary>
        private List<IPositionSupplier> GetRoutes(string routeFilesDirectory)
        {
            if (routeFilesDirectory == null)
            {
                throw new ArgumentNullException(nameof(routeFilesDirectory));
            }

            return Directory.GetFiles(routeFilesDirectory)
                .Select(filePath =>
                {
                    // A file that cannot be read or parsed, or that holds no point, is logged and
                    // skipped, so there are only as many radios as routes with points.
                    try
                    {
                        var points = ParsePoints(File.ReadAllText(filePath));
                        if (points.Count == 0)
                        {
                            throw new InvalidDataException("The route has no points.");
                        }

                        return new PositionSupplier(points);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception when reading routes from: " + filePath);
                        Console.WriteLine(ex.StackTrace);
                        return null;
                    }
                })
                .Where(o => o != null)
                .ToList<IPositionSupplier>();
        }

        /// <summary>
        /// Expects a JSON array of objects with string Lat and Lon properties, matched
        /// case-sensitively by default. A file holding just null yields null, whose Count then
        /// throws and the file is skipped.
        /// </summary>
        private List<Point> ParsePoints(string json)
        {
            return JsonSerializer.Deserialize<List<Point>>(json);
        }
    }
}
