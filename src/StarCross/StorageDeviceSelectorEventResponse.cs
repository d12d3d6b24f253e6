/*
 * Defines three response values, None, Prompt and Force, numbered zero to two.
 */
namespace StarCross
{
    public enum StorageDeviceSelectorEventResponse
    {
        None = 0,
        Prompt = 1,
        Force = 2,
    }
}
