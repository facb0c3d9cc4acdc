// Stand-in for the missing driver library RgbDriverKit (placeholder while it is written).
namespace RgbDriverKit
{
    public abstract class Device
    {
    }
}
