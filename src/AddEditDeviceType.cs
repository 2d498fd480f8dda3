namespace HealthMonitor
{
    /// <summary>
    /// Device types in the order of the add/edit device drop-down; 0 means no type chosen.
    /// </summary>
    public enum AddEditDeviceType
    {
        CameraFixed = 1,
        CameraPTZ,
        ServerRunningVMS,
        NVR,
        AccessControllerController,
        AccessControllerDoor,
        LEDLighting,
        NetworkSwitch,
        AudioController,
        AudioMicrophone,
        AudioSpeaker,
        WirelessTransmitter,
        WirelessReceiver,
        Other
    };
}
