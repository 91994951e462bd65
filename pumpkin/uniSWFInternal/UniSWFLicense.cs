/*
 * Reports the license tier: isPro always returns false, so Pro features stay unavailable.
 */
namespace pumpkin.uniSWFInternal
{
	public class UniSWFLicense
	{
		public static string PRO_WARNING_STR = "uniSWF Pro required";
		public static bool isPro()
		{
			return false;
		}
	}
}
