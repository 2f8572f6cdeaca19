/*
 * A console messenger. Main takes a host, port, name and password, points a TOCConnection at that
 * login server, registers a PrintingListener and signs on. It then turns each typed NAME: MESSAGE
 * line into an IM until an empty line or the end of input, and then it signs off. Each TOCListener
 * callback in PrintingListener formats its event name and arguments into one space-separated line.
 * That line goes to the virtual Print, the only place output happens, so a subclass such as the
 * tests' Recorder can capture the lines instead of writing them to the console.
 */
using System;
using System.Collections;
using Velverex.Net.CTL;

namespace Velverex.Net.CTL.Example
{
	/// <summary>
	/// Prints one line for every event: its name and arguments.
	/// </summary>
	public class PrintingListener : TOCListener
	{
		/// <summary>
		/// Every handler below goes through this method, so overriding it alone redirects all event
		/// output.
		/// </summary>
		protected virtual void Print(string line)
		{
			Console.WriteLine(line);
		}

		#region TOCListener
		public void Connected()
		{
			this.Print("Connected");
		}

		public void Disconnected()
		{
			this.Print("Disconnected");
		}

		public void BuddyListReceived(Hashtable buddies)
		{
			this.Print("BuddyListReceived " + buddies.Count);
		}

		/// <summary>
		/// Fields are joined with single spaces and bools print as True or False. For example, bob
		/// sending "hi: (there)" as a buddy, not automatically, prints "MessageReceived bob hi:
		/// (there) True False". A message with spaces can't be split back into fields, so readers
		/// match whole prefixes.
		/// </summary>
		public void MessageReceived(string buddy, string message, bool isBuddy, bool auto)
		{
			this.Print("MessageReceived " + buddy + " " + message + " " + isBuddy + " " + auto);
		}

		/// <summary>
		/// Same line as the four-argument form, with the language appended last, e.g.
		/// "MessageReceived bob bonjour False False fr".
		/// </summary>
		public void MessageReceived(string buddy, string message, bool isBuddy, bool auto, string language)
		{
			this.Print("MessageReceived " + buddy + " " + message + " " + isBuddy + " " + auto + " " + language);
		}

		public void ClientEvent(string buddy, int status)
		{
			this.Print("ClientEvent " + buddy + " " + status);
		}

		public void BuddyArt(string buddy, string unknown)
		{
			this.Print("BuddyArt " + buddy + " " + unknown);
		}

		public void BuddySignedOn(string buddy)
		{
			this.Print("BuddySignedOn " + buddy);
		}

		public void BuddySignedOff(string buddy)
		{
			this.Print("BuddySignedOff " + buddy);
		}

		public void BuddyAway(string buddy)
		{
			this.Print("BuddyAway " + buddy);
		}

		public void BuddyReturned(string buddy)
		{
			this.Print("BuddyReturned " + buddy);
		}

		public void BuddyAdded(string buddy)
		{
			this.Print("BuddyAdded " + buddy);
		}

		public void BuddyAdded(string buddy, string group)
		{
			this.Print("BuddyAdded " + buddy + " " + group);
		}

		public void DenyAdded(string buddy)
		{
			this.Print("DenyAdded " + buddy);
		}

		public void PermitAdded(string buddy)
		{
			this.Print("PermitAdded " + buddy);
		}

		public void BuddyDropped(string name, string group)
		{
			this.Print("BuddyDropped " + name + " " + group);
		}

		public void DenyDropped(string name)
		{
			this.Print("DenyDropped " + name);
		}

		public void PermitDropped(string name)
		{
			this.Print("PermitDropped " + name);
		}

		public void GroupDropped(string group)
		{
			this.Print("GroupDropped " + group);
		}

		/// <summary>
		/// The argument array is joined with ':' rather than spaces, so error 901 with {"carol"}
		/// prints "Error 901 carol", and an empty array leaves a trailing space.
		/// </summary>
		public void Error(int error, string[] args)
		{
			this.Print("Error " + error + " " + string.Join(":", args));
		}

		public void ChatroomJoined(string chatroomID, string chatroomName)
		{
			this.Print("ChatroomJoined " + chatroomID + " " + chatroomName);
		}

		public void ChatroomMessageReceived(string chatroomID, string sender, string message, bool whisper)
		{
			this.Print("ChatroomMessageReceived " + chatroomID + " " + sender + " " + message + " " + whisper);
		}

		public void ChatroomMessageReceived(string chatroomID, string sender, string message, bool whisper, string language, string unknown)
		{
			this.Print("ChatroomMessageReceived " + chatroomID + " " + sender + " " + message + " " + whisper + " " + language + " " + unknown);
		}

		public void ChatroomUpdate(string chatroomID, string buddy, bool inside)
		{
			this.Print("ChatroomUpdate " + chatroomID + " " + buddy + " " + inside);
		}

		public void ChatroomInvite(string chatroomID, string chatroomName, string sender, string message)
		{
			this.Print("ChatroomInvite " + chatroomID + " " + chatroomName + " " + sender + " " + message);
		}

		public void ChatroomDropped(string chatroomID)
		{
			this.Print("ChatroomDropped " + chatroomID);
		}

		public void AdminFormatStatus(int code, string[] args)
		{
			this.Print("AdminFormatStatus " + code + " " + string.Join(":", args));
		}

		public void AdminPasswordStatus(int code, string[] args)
		{
			this.Print("AdminPasswordStatus " + code + " " + string.Join(":", args));
		}

		public void UrlReceived(string url)
		{
			this.Print("UrlReceived " + url);
		}

		public void DirStatus(int status, string[] args)
		{
			this.Print("DirStatus " + status + " " + string.Join(":", args));
		}

		public void NickStatus(int status, string[] args)
		{
			this.Print("NickStatus " + status + " " + string.Join(":", args));
		}

		public void Warned(string buddy, int amount)
		{
			this.Print("Warned " + buddy + " " + amount);
		}

		public void IsPaused(bool state)
		{
			this.Print("IsPaused " + state);
		}

		public void RvousPropose(string buddy, string UUID, string cookie, int seq, string rip, string pip, string vip, string port, string[] tlv)
		{
			this.Print("RvousPropose " + buddy + " " + UUID + " " + cookie + " " + seq + " " + rip + " " + pip + " " + vip + " " + port + " " + string.Join(":", tlv));
		}
		#endregion
	}

	/// <summary>
	/// Signs on, prints every event and sends each line typed as NAME: MESSAGE as an IM; a name
	/// that is messaged is added as a buddy, so its sign-on and sign-off show. An empty line or the
	/// end of input signs off.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			// Exit codes are 2 for wrong usage, 1 when sign-on throws and 0 after a normal
			// sign-off.
			if (args.Length != 4)
			{
				Console.WriteLine("usage: HOST PORT NAME PASSWORD");
				return 2;
			}
			TOCConnection connection = new TOCConnection();
			connection.LoginServer = args[0];
			connection.LoginPort = int.Parse(args[1]);
			// The listener is added before SignOn so that no event raised from sign-on onward is
			// missed.
			connection.AddTOCListener(new PrintingListener());
			try
			{
				connection.SignOn(args[2], args[3]);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}

			string line;
			// A null from ReadLine (end of input) or an empty line ends the loop, and either way
			// leads to SignOff.
			while ((line = Console.ReadLine()) != null && line.Length > 0)
			{
				int colon = line.IndexOf(':');
				// IndexOf gives -1 when there is no colon and 0 when the line starts with one;
				// both are skipped, since neither leaves a name.
				if (colon < 1) continue;
				// Only the first colon splits, so "bob: a:b" sends "a:b" to bob; both parts are
				// trimmed of surrounding spaces.
				string buddy = line.Substring(0, colon).Trim();
				// Only an unknown name is added, to the group Buddies, so a name already listed
				// keeps its group.
				if (connection.GetBuddy(buddy) == null) connection.AddBuddy(buddy, "Buddies");
				connection.SendMessage(buddy, line.Substring(colon + 1).Trim());
			}
			connection.SignOff();
			return 0;
		}
	}
}
