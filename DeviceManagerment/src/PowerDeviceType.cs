/*
 * Lists selectable power meter kinds; OPHIR_NOVAII implicitly takes the value 2.
 */
namespace DeviceManagerment
{
    public enum PowerDeviceType
    {
        None = 0,
        THORLABS = 1,
        OPHIR_NOVAII
    }
}
