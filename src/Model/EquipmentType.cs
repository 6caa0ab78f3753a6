namespace IntraoralCamera.Model
{
    /// <summary>
    /// 设备类型, as CaptureSDK.CheckDev reports it in tagDevInfo.type.
    /// </summary>
    public enum EquipmentType
    {
        None = 0,
        ARI_Z1 = 1,
        IOCA_Key3 = 2,
        IOCA_Key5 = 3,
        ATS_Key3 = 4,
        SELSARA_A9W = 5
    }
}
