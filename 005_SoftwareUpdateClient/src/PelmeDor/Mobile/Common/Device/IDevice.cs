using System.Windows.Forms;

namespace PelmeDor.Mobile.Common.Device
{
    /// <summary>
    /// The handheld the program runs on.
    /// </summary>
    public interface IDevice
    {
        DeviceFactory.DeviceType DeviceType { get; }

        string DeviceID { get; }

        /// <summary>
        /// Whether the device switches itself off when idle.
        /// </summary>
        bool AutoPowerOffEnabled { get; set; }

        void Initialise();

        void DeInitialise();

        /// <summary>
        /// Brings up the data connection; false when it could not be made.
        /// </summary>
        bool Connect();

        void Disconnect();

        void MakeFullScreen(Form form, bool fullScreen);
    }
}
