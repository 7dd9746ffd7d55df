/*
 * Punch kinds for a log entry, numbered 0 to 3, plus UNDEFINED at 99.
 */
namespace Galderex.Devices.Logs
{
	public enum RegistrationTypes
	{
		IN,
		OUT,
		BREAK_OUT,
		BREAK_IN,
		UNDEFINED = 99
	}
}
