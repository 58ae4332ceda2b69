/*
 * Kinds of radio; non-mobile routes produce base stations.
 */
namespace RadioDataServer.DataModel
{
    public enum RadioType
    {
        Portable,
        Car,
        BaseStation,
    }
}
