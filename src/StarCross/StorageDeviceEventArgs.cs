/*
 * Event data carrying a storage device selector's response.
 */
namespace StarCross {
    using System;

    public class StorageDeviceEventArgs : EventArgs {
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }
}
