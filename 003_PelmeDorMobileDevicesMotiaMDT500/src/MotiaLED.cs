namespace PelmeDor.Mobile.Devices.MotiaMDT5000
{
    public enum MotiaLED
    {
        BLUETOOTH = 0,
        /// <summary>
        /// Later members number on from BLUETOOTH (GSM is 1), so reordering changes values.
        /// </summary>
        GSM,
        CAN,
        WLAN,
        GPS,
    }
}
