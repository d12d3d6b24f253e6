namespace StarCross {
    using System;

    /// <summary>
    /// Tells its handlers when the storage device is removed or its selector is canceled; each
    /// handler answers through StorageDeviceEventArgs.EventResponse.
    /// </summary>
    public class StorageDeviceManager {
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
    }
}
