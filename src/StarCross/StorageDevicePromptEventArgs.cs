/*
 * Event data telling handlers whether to prompt for a device.
 */
namespace StarCross {
    using System;

    public class StorageDevicePromptEventArgs : EventArgs {
        public bool PromptForDevice { get; set; }
    }
}
