/*
 * Maps a utility network type to the supported network type, one to one for gravity, pressurized
 * and cable.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Interfaces.Construction;

internal class NetworkTypeConverter
{
    public static SupportedNetworkType ConvertNetworkType(UtilityNetworkType networkType)
    {
        switch (networkType)
        {
            case UtilityNetworkType.Gravity:
                return SupportedNetworkType.Gravity;

            case UtilityNetworkType.Pressurized:
                return SupportedNetworkType.Pressurized;

            case UtilityNetworkType.Cable:
                return SupportedNetworkType.Cable;

            // Any other value, including an integer outside the named members, yields Unknown
            // instead of throwing.
            default:
                return SupportedNetworkType.Unknown;
        }
    }
}
