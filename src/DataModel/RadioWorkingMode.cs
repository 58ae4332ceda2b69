/*
 * Activity state of a radio, written by name in the JSON.
 */
namespace RadioDataServer.DataModel
{
    public enum RadioWorkingMode 
    {
        Idle,
        Data,
        Voice 
    }
}
