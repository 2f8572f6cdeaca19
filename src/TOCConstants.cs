/*
 * Groups integer codes and capability identifier strings into one class of public constants, so
 * other code can refer to them by name instead of by literal value. Because they are const, each
 * value is copied into every calling assembly when it is compiled, so changing one here means
 * rebuilding the code that uses it.
 */
namespace Velverex.Net.CTL
{
    public class TOCConstants
    {
        /// <summary>
        /// SERVICE_UNKNOWN is the only negative value here, while the other service codes run from
        /// 0 to 4.
        /// </summary>
        public const int SERVICE_UNKNOWN = -1;
        public const int SERVICE_UNCONFIRMED = 0x0;
        public const int SERVICE_NORMAL = 0x1;
        public const int SERVICE_CELL = 0x2;
        public const int SERVICE_AOL = 0x3;
        public const int SERVICE_ICQ = 0x4;
        /// <summary>
        /// These five codes run from 1 to 5 and none of them is 0, so a zero value matches no mode.
        /// </summary>
        public const int PERMIT_ALL = 0x1;
        public const int DENY_ALL = 0x2;
        public const int PERMIT_SOME = 0x3;
        public const int DENY_SOME = 0x4;
        public const int ALLOW_BUDDIES_ONLY = 0x5;
        public const int CLIENT_EVENT_STOPPED = 0x0;
        public const int CLIENT_EVENT_ENTERED = 0x1;
        public const int CLIENT_EVENT_TYPING = 0x2;
		/// <summary>
		/// Capability identifiers are kept as strings in GUID text form, and their letter case is
		/// not uniform, so any comparison made against them has to decide whether case counts.
		/// </summary>
		public const string CAP_TALK = "09461341-4C7F-11D1-8222-444553540000";
        public const string CAP_DIRECT_PLAY = "09461342-4C7F-11D1-8222-444553540000";
        public const string CAP_FILE_TRANSFER = "09461343-4C7F-11D1-8222-444553540000";
        public const string CAP_ICQ_RELAY = "09461344-4C7F-11D1-8222-444553540000";
        public const string CAP_DIRECT_IM = "09461345-4C7F-11D1-8222-444553540000";
        public const string CAP_BUDDY_ICON = "09461346-4C7F-11D1-8222-444553540000";
        public const string CAP_ADD_INS = "09461347-4C7F-11D1-8222-444553540000";
        public const string CAP_FILE_SHARE = "09461348-4C7F-11D1-8222-444553540000";
        public const string CAP_CHANNEL2 = "09461349-4C7F-11D1-8222-444553540000";
        public const string CAP_GAMES = "0946134a-4C7F-11D1-8222-444553540000";
        public const string CAP_INVALID_GAMES = "0946134A-4C7F-11D1-2282-444553540000";
        public const string CAP_SEND_LIST = "0946134B-4C7F-11D1-8222-444553540000";
        public const string CAP_AIMICQ = "0946134D-4C7F-11D1-8222-444553540000";
        public const string CAP_UTF8 = "0946134E-4C7F-11D1-8222-444553540000";
        /// <summary>
        /// 0x400 is 1024.
        /// </summary>
        public const int MESSAGE_LENGTH_LIMIT = 0x400;
    }
}
