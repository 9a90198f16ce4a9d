namespace Zenlanix.SDK
{
    /// <summary>
    /// Read side of the SDK: the room's screen size, the device's substitute for a missing value, and the
    /// devices connected on each side.
    /// </summary>
    public interface ISDKDataSource
    {
        float ScreenWidth { get; }
        float ScreenHeight { get; }
        float MaxFloat { get; }
        SDKDataModel.FSSDeviceInfo LeftDevice { get; }
        SDKDataModel.FSSDeviceInfo RightDevice { get; }
        void SetLeftDevice(SDKDataModel.FSSDeviceInfo connectedDevice);
        void SetRightDevice(SDKDataModel.FSSDeviceInfo connectedDevice);
    }
}
