namespace PelmeDor.Mobile.Devices.MotiaMDT5000
{
    public enum MotiaLED
    {
        BLUETOOTH = 0,
        /// <summary>
        /// Later members number implicitly from zero, so reordering changes values.
        /// </summary>
        GSM,
        CAN,
        WLAN,
        GPS,
    }
}
