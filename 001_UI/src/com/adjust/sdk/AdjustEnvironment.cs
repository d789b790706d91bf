/*
 * Names the two Adjust environments, Sandbox and Production, as enum values.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }
}
