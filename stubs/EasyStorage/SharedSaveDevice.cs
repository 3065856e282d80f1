// Stand-in for the EasyStorage save-device library (not served): the save device shared by all
// players. A PC has no device chooser: PromptForDevice takes the local save folder, and
// DeviceSelected is raised from the component's next Update.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>
    /// What the device does after its selector was canceled or it was disconnected.
    /// </summary>
    public enum SaveDeviceEventResponse
    {
        /// <summary>Leave the device unchosen.</summary>
        Nothing,
        /// <summary>Ask for a device again.</summary>
        Force,
    }

    /// <summary>
    /// Arguments of the canceled and disconnected events; handlers set Response.
    /// </summary>
    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    /// <summary>
    /// One save device for every player, chosen once.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
        private bool m_promptPending;

        /// <summary>
        /// Raised from Update once a device has been chosen; the sender is this device.
        /// </summary>
        public event EventHandler DeviceSelected;

        /// <summary>
        /// Raised from Update when no device could be chosen (the save folder cannot be created).
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;

        /// <summary>
        /// Raised when the chosen device goes away. A local folder is never unplugged, so a PC
        /// never raises it.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public SharedSaveDevice()
            : base(null)
        {
        }

        /// <summary>
        /// Asks for a device. The choice is made in the next Update, which raises DeviceSelected,
        /// so handlers added right after this call are still called.
        /// </summary>
        public void PromptForDevice()
        {
            m_promptPending = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (m_promptPending)
            {
                m_promptPending = false;
                try
                {
                    ChooseFolder();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    SaveDeviceEventArgs args = new SaveDeviceEventArgs();
                    if (DeviceSelectorCanceled != null)
                    {
                        DeviceSelectorCanceled(this, args);
                    }
                    // Force asks again on the next Update.
                    m_promptPending = args.Response == SaveDeviceEventResponse.Force;
                }

                if (IsReady && DeviceSelected != null)
                {
                    DeviceSelected(this, EventArgs.Empty);
                }
            }

            base.Update(gameTime);
        }
    }
}
