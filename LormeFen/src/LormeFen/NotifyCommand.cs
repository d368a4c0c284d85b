/*
 * Lists notification kinds as implicit ordinals numbered from zero in declaration order.
 */
namespace LormeFen
{
    public enum NotifyCommand
    {
        Connected,
        SentData,
        ReceivedData,
        // 扫描数据
        ReceivedScanData,
        Error
    }
}
