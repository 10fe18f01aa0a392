/*
 * Preferred login method; an uninitialised value defaults to None, the zero member.
 */
namespace StreamingService
{
    public enum EPreferredLoginMethod
    {
        None,
        OAuth,
        UsernamePassword
    }
}
