// Stand-in for the PasswordDatabase library, which cannot be had here. Device_Interface names only
// its AccessLevel type, as the type of an out parameter; no member of it is used.
namespace PasswordDatabase
{
	public enum AccessLevel
	{
	}
}
