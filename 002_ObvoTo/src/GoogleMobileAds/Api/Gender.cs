/*
 * Gender values with fixed integers, where Unknown is zero.
 */
namespace GoogleMobileAds.Api
{
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2,
    };
}
