/*
 * Enumerates known device kinds, numbered implicitly from Qwave as 0 to Unknown as 8.
 */
namespace DeviceSupport
{
    public enum DeviceType
    {
        Qwave,
        Qstick,
        Qwave2,
        SwissHandheld2,
        TalvoRoHandheld2,
        JalnovelHandheld2,
        QwaveUart,
        NodNano,
        Unknown,
    }
}
