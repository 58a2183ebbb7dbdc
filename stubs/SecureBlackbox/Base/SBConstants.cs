// Stand-in for SecureBlackbox (a commercial library not served by any registry): its constants (none is used by the code).
namespace SecureBlackbox.Base;

public static class SBConstants
{
}
