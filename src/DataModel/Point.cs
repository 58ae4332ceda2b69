/*
 * One route point, with latitude and longitude kept as strings.
 */
namespace RadioDataServer.DataModel
{
    public class Point
    {
        public string Lat { get; set; }

        public string Lon { get; set; }
    }
}
