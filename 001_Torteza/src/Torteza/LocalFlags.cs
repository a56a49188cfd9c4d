/*
 * Holds constant string keys for boot camp and native home flags, so callers share one spelling of
 * each. BOOT_CAMP_SYSTEM_HELP_BASE ends in a hyphen, unlike the others.
 */
namespace Torteza
{
	public class LocalFlags
	{
		public const string BOOT_CAMP_OPENED_FIRST_PAGE = "boot-camp-opened-first-page";

		public const string BOOT_CAMP_OPENED_RULE = "boot-camp-opened-rule";

		public const string BOOT_CAMP_OPENED_SPECIAL = "boot-camp-opened-special";

		public const string BOOT_CAMP_OPENED_MYSELF_MENU = "boot-camp-opened-myself-menu";

		public const string BOOT_CAMP_SYSTEM_HELP_BASE = "boot-camp-system-help-";

		public const string NATIVE_HOME_OPENED_HOME_USER_MENU = "native-home-opened-user-menu";
	}
}
