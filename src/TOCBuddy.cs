using System;
namespace Velverex.Net.CTL
{
	public class TOCBuddy
	{
		/// <summary>
		/// Constructor just sets the name and group </summary>
		/// <param name="name"> buddy name </param>
		/// <param name="group"> group the buddy belongs too </param>
		public TOCBuddy(String name, String group)
		{
			// Name and group are stored as given; online, away, idle and signon start at false or
			// zero until the setters run.
			this.name = name;
			this.group = group;
		}

		/// Permission Constants
		public static int PERMISSION_NORMAL = 0;
		public static int PERMISSION_PERMIT = 1;
		public static int PERMISSION_DENY = 2;

		public int Service;

		// the name of the buddy
		private String name;
		// the group its under
		private String group;
		// is the buddy online
		private bool online;
		// how long have they been idle for
		private int idleTime;
		// when did they signon
		private long signonTime;
		// are they away
		private bool isAway;
		// what is their permission "state"
		private int permissionLevel = PERMISSION_NORMAL;


		/// <summary>
		/// Get the name of the buddy
		/// </summary>
		/// <returns> name of buddy </returns>
		public String GetName()
		{
			return name;
		}

		/// <summary>
		/// Get the group of the buddy
		/// </summary>
		/// <returns> group buddy belongs too </returns>
		public String GetGroup()
		{
			return group;
		}

		/// <summary>
		/// Set the permission level </summary>
		/// <param name="state"> permission state to set </param>
		public void SetPermissionState(int state)
		{
			// The value is stored as given with no range check, so callers should pass one of the
			// PERMISSION_ constants (0, 1 or 2).
			permissionLevel = state;
		}

		/// <summary>
		/// Is the buddy online
		/// </summary>
		/// <returns> true if online, false if not </returns>
		public bool IsOnline()
		{
			return online;
		}

		/// <summary>
		/// Sets the online status of this buddy
		/// </summary>
		/// <param name="status"> true if online, false if not </param>
		public void SetOnline(bool status)
		{
			online = status;
		}

		/// <summary>
		/// Sets how long this buddy has been idle
		/// </summary>
		/// <param name="minutes"> number of minutes idle </param>
		public void SetIdle(int minutes)
		{
			// The value is in minutes, while signon time is in seconds.
			idleTime = minutes;
		}

		/// <summary>
		/// Gets how long this buddy has been idle
		/// </summary>
		/// <returns> minutes idle </returns>
		public int GetIdle()
		{
			return idleTime;
		}

		/// <summary>
		/// Sets the signon time
		/// </summary>
		/// <param name="seconds"> seconds since epoch signon time </param>
		public void SetSignonTime(long seconds)
		{
			// Kept as a long, so seconds since the epoch stay representable past the 32-bit limit
			// an int would hit.
			signonTime = seconds;
		}

		/// <summary>
		/// Gets the signon time
		/// </summary>
		/// <returns> seconds since epoch signon time </returns>
		public long GetSignonTime()
		{
			return signonTime;
		}

		/// <summary>
		/// returns buddy name as string
		/// </summary>
		/// <returns> name of buddy </returns>
		public override string ToString()
		{
			// Returns null when the buddy was built with a null name, since the name is stored as
			// given.
			return name;
		}

		/// <summary>
		/// Sets whether or not this buddy is away
		/// </summary>
		/// <param name="away"> true if away, false if not </param>
		public void SetAway(bool away)
		{
			// Away is tracked apart from online, so a buddy can be away while offline.
			isAway = away;
		}

		/// <summary>
		/// Is this buddy away
		/// </summary>
		/// <returns> true if away, false if not </returns>
		public bool IsAway()
		{
			return isAway;
		}
	}

}
