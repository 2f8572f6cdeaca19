/*
 * Keeps one client session with a chat server over a TCP socket, with every command and reply
 * carried in a frame that starts with '*', then a type byte, a 16-bit sequence number and a
 * big-endian 16-bit length. SignOn opens the socket, performs the sign-on handshake and the text
 * login, and then starts a background thread that runs run. That thread reads one frame at a time
 * and passes each decoded text line to parseTocData. parseTocData splits the line on colons,
 * updates the shared buddy table and the permit and deny lists, and notifies each registered
 * TOCListener through the fire methods. Public command methods write frames through sendFlap on
 * the caller's thread, so they share the stream and the sequence counter with the reader thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Text;
using System.Collections;

namespace Velverex.Net.CTL  
{
	public class TOCConnection		
	{		

		#region Properties
		/// <summary>
		/// Host and port that ConnectToTOC opens the socket to; a change only takes effect if it is
		/// made before SignOn.
		/// </summary>
		private string loginServer = "aimexpress.oscar.aol.com";
		private int loginPort = 5190;
		/// <summary>
		/// These two values are never connected to here; sendSignonFlap writes them as text into
		/// the login command.
		/// </summary>
		private string authorizerServer = "login.oscar.aol.com";
		private int authorizerPort = 29999;


		// Oscar Connection info
		private TcpClient connection = null;		
		/// <summary>
		/// Comes from connection and is set back to null by closeConnection; every read and write
		/// in this class goes through it.
		/// </summary>
		private NetworkStream stream = null;
		/// <summary>
		/// A new thread is created for each successful SignOn and runs run until the session ends.
		/// </summary>
		private Thread connectionThread = null;

		// REVISION used (by AIM clients) to determine client type
		private string REVISION = "\"TIC://Revision: 1.61 \" 160 US \"\" \"\" 3 0 30303 -kentucky -utf8 94791632";

		// Other private vars used during the process
		private int seqNo = 4;
		private string VERSION = "CTL";
		private string username = "";
		private string password = "";
		/// <summary>
		/// Mirrors the last mode given to SetPermitMode; the server is not asked for it.
		/// </summary>
		private int permitMode = TOCConstants.PERMIT_ALL;
		/// <summary>
		/// Set true only after the server accepts the login; run loops while it is true, and
		/// SignOff or a failed read clears it.
		/// </summary>
		private bool isConnected = false;
		/// <summary>
		/// ASCII gives one byte per char, so lengths taken from string.Length match the byte count;
		/// chars outside ASCII are encoded as '?'.
		/// </summary>
		private ASCIIEncoding Enc = new ASCIIEncoding();

		//buddies, person on their permit list, deny list, group
		private Hashtable buddies = new Hashtable(); 
		/// <summary>
		/// Unlike buddies, the deny and permit lists hold names exactly as received, with no
		/// normalizing.
		/// </summary>
		private ArrayList denyBuddies = new ArrayList(); 
		private ArrayList permitBuddies = new ArrayList();
		/// <summary>
		/// Replaced by a new list on each add or remove rather than changed in place.
		/// </summary>
		private ArrayList listeners = new ArrayList(2);
		
		/// <summary>
		/// The value is written as the second byte of each outgoing frame.
		/// </summary>
		protected enum FrameType 
		{
			SignOn = 1,
			Data = 2,
			Error = 3,
			SignOff = 4,
			KeepAlive = 5,
		}
		#endregion

		public TOCConnection() : base()
		{

		}

		public TOCConnection(string clientName)
		{
			VERSION = clientName;
		}

		/// <summary>
		/// Only used as text inside the login command, so it must be set before SignOn.
		/// </summary>
		public int AuthorizationPort 
		{
			get 
			{
				return this.authorizerPort;
			}
			set 
			{
				this.authorizerPort = value;
			}
		}

		public string AuthorizationServer 
		{
			get 
			{
				return this.authorizerServer;
			}

			set 
			{
				this.authorizerServer = value;
			}
		}

		public string GetUsername() 
		{
			return username;
		}

		/// <summary>
		/// Read by ConnectToTOC; set before SignOn.
		/// </summary>
		public int LoginPort 
		{
			get 
			{
				return this.loginPort;
			}
			set 
			{
				this.loginPort = value;
			}
		}

		public string LoginServer 
		{
			get 
			{
				return this.loginServer;
			}
			set 
			{
				this.loginServer = value;
			}
		}

		#region public void run()
		/// <summary>
		/// Runs on connectionThread and is the only reader of incoming frames after login, so all
		/// incoming events reach listeners on this thread.
		/// </summary>
		public void run() 
		{

			while (this.isConnected) 
			{
				try 
				{
					// Blocks until a frame arrives; null means the first byte was not '*', which
					// includes end of stream, where ReadByte gives -1.
					string data = readFlap();

					if (data != null) this.parseTocData(data);
					else this.isConnected = false;
				} 
				catch (Exception e) 
				{
					// A bad line (a failed int.Parse, a short field array) or a read error is
					// printed, and the loop goes on with the next frame while isConnected stays
					// true.
					Console.WriteLine(e);
				}
			}
			// Reached after SignOff or a null read; the socket is closed before Disconnected
			// fires, so listeners see a closed session.
			closeConnection();
			this.fireDisconnected();
		}
		#endregion

		#region private int nextSeqNo()
		/// <summary>
		/// Pre-increments and masks to 0..65535, so 65535 wraps to 0.
		/// </summary>
		private int nextSeqNo() 
		{
			this.seqNo = ( ++this.seqNo & 0xffff );
			return this.seqNo;
		}
		#endregion

		#region private void parseTocData(string data)
		/// <summary>
		/// Dispatches on the command word before the first colon; unknown words are printed and
		/// otherwise ignored.
		/// </summary>
		private void parseTocData(string data) 
		{
			Console.WriteLine(data);
			// Splitting on every colon breaks apart message text that contains colons, so the
			// branches below rejoin the trailing fields with ':'.
			string[] args = data.Split(':');

			//branch on what kind of data was received
			if (args[0].Equals("CONFIG2")) 
			{
				// Keeps everything after the first colon intact, including later colons and the
				// newlines that processConfig reads line by line.
				string config = data.Substring(data.IndexOf(':') + 1);
				processConfig(config);
				// Fires only when processConfig returns normally; if it throws, the exception goes
				// to run's handler and no event is sent.
				this.fireConfigReceived();
			} 
			else if (args[0].Equals("IM_IN2")) 
			{
				if (args.Length >= 4) 
				{
					string buddy    = args[1];
					string auto     = args[2];
					string message  = args[3];
					// For example "IM_IN2:bob:F:hi: there" splits into five parts, and the message
					// becomes "hi: there".
					for (int i=4; i < args.GetLength(0); i++) message+=":"+args[i];

					// isBuddy is true only when the sender's normalized name is in the buddies
					// table; auto is true when the second field starts with 'T'.
					TOCBuddy tb = this.GetBuddy(buddy);
					bool isB = true;
					if (tb == null) 
					{
						isB = false;
					}
					this.fireMessageReceived(buddy, message.Trim(), isB, auto.StartsWith("T"));
				} 
				else Console.WriteLine("IM_IN2: Expected >= 4 but found " + args.GetLength(0));
			} 
			else if (args[0].Equals("IM_IN_ENC2")) 
			{
				// The message starts at the tenth field; the fields between the auto flag and the
				// language are parsed but not forwarded.
				if (args.GetLength(0) >= 10) 
				{                    
					string buddy    = args[1];
					string auto     = args[2];
					string time     = args[3];
					string flag     = args[4];
					string unknown  = args[5];
					string unknown2 = args[6];
					string unknown3 = args[7];
					string language = args[8];
					string message  = args[9];
					for (int i=10; i < args.GetLength(0); i++) message+=":"+args[i];

					TOCBuddy tb = this.GetBuddy(buddy);
					bool isB = true;
					if (tb == null) 
					{
						isB = false;
					}
					this.fireMessageReceived(buddy, message.Trim(), isB, auto.StartsWith("T"), language);
				} 
				else Console.WriteLine("IM_IN_ENC2: Expected >= 10 but found " + args.Length);
			} 
			else if (args[0].Equals("CLIENT_EVENT2")) 
			{
				if (args.Length == 3) 
				{
					string buddy = args[1];
					// A non-numeric status throws here, and run prints it.
					int status = int.Parse(args[2]);
					this.fireClientEvent(buddy, status);
				} 
				else Console.WriteLine("CLIENT_EVENT2: Expected 3 but found " + args.Length);
			} 
			else if (args[0].Equals("BART2")) 
			{
				if (args.Length >= 3) 
				{
					string cookie = args[1];
					// data2 keeps a leading colon: "BART2:c:x:y" passes cookie "c" and ":x:y".
					string data2  = "";
					for (int i=2; i<args.Length; i++)
						data2 += ":" + args[i];

					this.fireBart(cookie, data2);
				} 
				else Console.WriteLine("BART2: Expected >= 3 but found " + args.Length);
			} 
			else if (args[0].Equals("NEW_BUDDY_REPLY2")) 
			{
				if (args.Length == 3) 
				{
					string buddy  = args[1];
					string action = args[2];
					// Only an "added" action, in any case, fires; other actions are dropped
					// without notice.
					if (action.ToLower().Equals("added")) 
						this.fireBuddyAdded(buddy);
				} 
				else Console.WriteLine(": Expected 3 but found " + args.Length);
			} 
			else if (args[0].Equals("INSERTED2")) 
			{
				// The second field selects what was inserted; "g" does nothing here.
				if (args[1].Equals("g")) // insert a new group
				{
				} 
				else if (args[1].Equals("b")) // insert a buddy
				{
					string insertingBuddy = args[2];
					string buddy          = args[3];
					string group          = args[4];

					TOCBuddy b = new TOCBuddy(buddy, group);
					// The indexer replaces any existing entry, including one that AddBuddy stored
					// earlier.
					this.buddies[this.normalizeString(buddy)] = b;
					this.fireBuddyAdded(buddy, group);
				} 
				else if (args[1].Equals("d")) // insert a deny
				{
					string insertingBuddy = args[2];
					// ArrayList keeps duplicates, so a repeated insert is listed twice and a later
					// Remove takes out only one copy.
					this.denyBuddies.Add(insertingBuddy);
					this.fireDenyAdded(insertingBuddy);
				} 
				else if (args[1].Equals("p")) // insert a permit
				{
					string insertingBuddy = args[2];
					this.permitBuddies.Add(insertingBuddy);
					this.firePermitAdded(insertingBuddy);
				}
			} 
			else if (args[0].Equals("UPDATE_BUDDY2")) 
			{
				// Exactly eight fields are required; any other count is printed and ignored.
				if (args.Length == 8) 
				{
					// UPDATE_BUDDY2:<Buddy Nickname>:<online T/F>:<warning
					// level (percent)>:<signon time>:<idle time>:<user Class
					// field>:<ICQ away status>
					string buddyName          = args[1];               // buddy nickname
					bool   online             = args[2].StartsWith("T"); // online T/F
					int    warningLevel       = int.Parse(args[3]);    // warning level (percent)
					long   signonTime         = long.Parse(args[4]);   // signon time
					int    idleTime           = int.Parse(args[5]);    // idle time in minutes
					string userClass          = args[6];               // user Class field
					string ICQawayStatus      = args[7];               //ICQ away status

					TOCBuddy tb = this.GetBuddy(buddyName);
					// An unknown name gets a local TOCBuddy that is not stored in the table, so
					// its state is lost after this message even though events still fire.
					if (tb == null) tb = new TOCBuddy(buddyName, null);
					if (online) 
					{
						tb.SetIdle(idleTime);
						tb.SetSignonTime(signonTime);

						// SignedOn fires only on the change from offline to online, not on every
						// update.
						if (!tb.IsOnline()) 
						{
							tb.SetOnline(true);
							this.fireBuddySignedOn(buddyName);
						}
						// NOTE: This section seems a bit hokey using the substring.
						// Should probably check some flags closer.
						if (userClass.Length == 3) 
						{
							if (userClass[2] == 'U' && !tb.IsAway()) 
							{
								tb.SetAway(true);
								this.fireBuddyAway(buddyName);
							}
						} 
						else 
						{
							if (tb.IsAway()) 
							{
								tb.SetAway(false);
								this.fireBuddyReturned(buddyName);
							}
						}

						// check for AIM users
						if (userClass[0] == 'A' || userClass[1] == 'A')
							tb.Service = TOCConstants.SERVICE_AOL;

						// check for ICQ users
						if (userClass[1] == 'C')
							tb.Service = TOCConstants.SERVICE_CELL;

						// check for unconfirmed users
						if (userClass[1] == 'U')
							tb.Service = TOCConstants.SERVICE_UNCONFIRMED;

						// check for oscar users
						if (userClass[1] == 'O')
							tb.Service = TOCConstants.SERVICE_NORMAL;

						// check for ICQ 2000 User
						if (userClass[1] == 'I')
							tb.Service = TOCConstants.SERVICE_ICQ;

					} 
					else if (tb.IsOnline()) 
					{
						tb.SetOnline(false);
						this.fireBuddySignedOff(buddyName);
					}
				} 
				else Console.WriteLine("UPDATE_BUDDY2: Expected 8 but found " + args.Length);
			} 
			else if (args[0].Equals("ERROR")) 
			{
				// The extra fields are rejoined and split again: "ERROR:901:bob" gives ["bob"],
				// and a bare "ERROR:901" gives [""].
				int errorcode = int.Parse(args[1]);
				string errorargs = "";
				if (args.Length > 2) 
				{
					errorargs = args[2];
					for (int i=3; i<args.Length; i++) errorargs += ":" + args[i];
				}

				this.fireTocError(errorcode, errorargs.Split(':'));
			} 
			else if (args[0].Equals("EVILED")) 
			{
				if (args.Length == 3) 
				{
					int amount = int.Parse(args[1]);
					string buddy = args[2];
					this.fireWarning(buddy, amount);
				} 
				else Console.WriteLine("EVILED: Expected 3 but found " + args.Length);
			} 
			else if (args[0].Equals("CHAT_JOIN")) 
			{
				if (args.Length == 3) 
				{
					string roomID = args[1];
					string roomName = args[2];
					this.fireChatJoined(roomID, roomName);
				} 
				else Console.WriteLine("CHAT_JOIN: Expected 3 but found " + args.Length);
			} 
			else if (args[0].Equals("CHAT_IN")) 
			{
				if (args.Length >= 5) 
				{
					string roomID = args[1];
					string who = args[2];
					bool whisper = args[3].StartsWith("T");
					string message = args[4];
					// Rejoins message text that contained colons.
					for (int i=5; i < args.Length; i++) message += (":" + args[i]);

					this.fireChatMessageReceived(roomID, who, message, whisper);
				} 
				else Console.WriteLine("CHAT_IN: Expected >= 5 but found " + args.Length);
			} 
			else if (args[0].Equals("CHAT_IN_ENC2")) 
			{
				if (args.Length >= 7) 
				{
					string roomID   = args[1];
					string who      = args[2];
					bool whisper    = args[3].StartsWith("T");
					string unknown  = args[4];
					string language = args[5];
					string message  = args[6];
					for (int i=7; i < args.Length; i++) message += (":" + args[i]);

					// The field before the language is passed as the last argument.
					this.fireChatMessageReceived(roomID, who, message, whisper, language, unknown);
				} 
				else Console.WriteLine("CHAT_IN_ENC2: Expected >= 7 but found " + args.GetLength(0));
			} 
			else if (args[0].Equals("CHAT_UPDATE_BUDDY")) 
			{
				if (args.Length >= 3) 
				{
					string roomID = args[1];
					bool   inside = args[2].StartsWith("T");
					// Each name after the second field produces its own ChatroomUpdate with the
					// same roomID and inside flag.
					for (int i=3; i<args.Length; i++) 
						this.fireChatUpdate(roomID, inside, args[i]);
				} 
				else Console.WriteLine("CHAT_UPDATE_BUDDY: Expected >= 3 but found " + args.Length);
			} 
			else if (args[0].Equals("CHAT_INVITE")) 
			{
				if (args.Length >= 5) 
				{
					string roomName = args[1];
					string sender   = args[2];
					string message  = args[3];
					string roomID   = args[4];
					// The room ID is the last field, so any colons inside it are rejoined.
					for (int i=5; i < args.Length; i++) roomID += ":" + args[i];

					this.fireChatInvite(roomID, roomName, sender, message);
				} 
				else Console.WriteLine("CHAT_INVITE: Expected >= 5 but found " + args.GetLength(0));
			} 
			else if (args[0].Equals("CHAT_LEFT")) 
			{
				if (args.Length == 2) 
				{
					string roomID = args[1];
					this.fireChatDropped(roomID);
				} 
				else Console.WriteLine("CHAT_LEFT: Expected 2 but found " + args.GetLength(0));
			} 
			else if (args[0].Equals("GOTO_URL")) 
			{
				// Only the third field is passed on; the second is dropped.
				if (args.Length == 3) this.fireUrlReceived(args[2]);
				else Console.WriteLine("GOTO_URL: Expected 3 but found " + args.GetLength(0));
			} 
			else if (args[0].Equals("DIR_STATUS"))  
			{
				if (args.Length >= 3) 
				{
					int code = int.Parse(args[1]);
					string args2  = "";
					// args2 starts with ':', so the array passed on begins with an empty element:
					// "DIR_STATUS:1:x" gives ["", "x"].
					for (int i=2; i<args.Length; i++) args2+= ":" + args[i];
					this.fireDirStatus(code, args2.Split(':'));
				} 
				else Console.WriteLine("DIR_STATUS: Expected >= 3 but found " + args.Length);
			} 
			else if (args[0].Equals("ADMIN_NICK_STATUS"))  
			{
				if (args.Length >= 2) 
				{
					int code = int.Parse(args[1]);
					string args2  = "";
					for (int i=2; i<args.Length; i++) args2+= ":" + args[i];
					this.fireNickStatus(code, args2.Split(':'));
				} 
				else Console.WriteLine("ADMIN_NICK_STATUS: Expected >= 2 but found " + args.Length);
			} 
			else if (args[0].Equals("ADMIN_PASSWD_STATUS"))  
			{
				if (args.Length >= 2) 
				{
					int code = int.Parse(args[1]);
					string args2  = "";
					for (int i=2; i<args.Length; i++) args2+= ":" + args[i];
					this.firePasswordStatus(code, args2.Split(':'));
				} 
				else Console.WriteLine("ADMIN_PASSWD_STATUS: Expected >= 2 but found " + args.Length);
			} 
			else if (args[0].Equals("PAUSE"))  
			{
				// A bare "PAUSE" reports paused; a later line that is exactly "SIGN_ON:TOC2.0"
				// reports resumed.
				if (args.Length == 1) firePause(true);
				else Console.WriteLine("PAUSE: Expected 1 but found " + args.Length);
			} 
			else if (data.Equals("SIGN_ON:TOC2.0")) firePause(false);
			else if (args[0].Equals("RVOUS_PROPOSE"))
			{
				// Args should be following:
				//		RVOUS_PROPOSE:<user>:<uuid>:<cookie>:<seq>:
				//		<rip>:<pip>:<vip>:<port>: <tlv>*
				if (args.Length >= 9)
				{
					string user = args[1];
					string uuid = args[2];
					string cookie = args[3];
					int seq = int.Parse(args[4]);
					string rip = args[5];
					string pip = args[6];
					string vip = args[7];
					string port = args[8];
					string tlv = "";
					// tlv starts with ':', so its split array begins with an empty element.
					for (int i = 9; i < args.Length; i++)
						tlv += ":" + args[i];

					this.fireRvousPropose(user, uuid, cookie, seq, rip, pip, vip, port, tlv.Split(':'));
				}
				else Console.WriteLine(": Expected >= 9 but found " + args.Length);
			}
			else if (args[0].Equals("DELETED2"))
			{
				// "b" removes the normalized key from the table; "d" and "p" remove the first list
				// entry that matches the raw name exactly; "g" only notifies.
				string operation = args[1];
				if (operation.Equals("b")) // delete buddy
				{
					string deletingBuddy = args[2];
					string group = args[3];
					this.buddies.Remove(this.normalizeString(deletingBuddy));
					this.fireBuddyRemoved(deletingBuddy, group);
				}
				else if (operation.Equals("d")) // delete deny
				{
					string deletingBuddy = args[2];
					this.denyBuddies.Remove(deletingBuddy);
					this.fireBuddyRemovedFromDeny(deletingBuddy);
				}
				else if (operation.Equals("p"))  // delete permit
				{
					string deletingBuddy = args[2];
					this.permitBuddies.Remove(deletingBuddy);
					this.fireBuddyRemovedFromPermit(deletingBuddy);
				}
				else if (operation.Equals("g")) // delete group
				{
					string group = args[2];
					this.fireGroupRemoved(group);
				}
			}
		}
		#endregion

		#region private void processConfig(string config)
		/// <summary>
		/// Reads the config one line at a time, keeping the most recent "g" line as the group for
		/// the "b" and "p" lines that follow.
		/// </summary>
		private void processConfig(string config) 
		{
			StringReader sr = new StringReader(config);
			string currentGroup = "";
			string line = null;
			TOCBuddy tb = null;

			while ((line = sr.ReadLine()) != null)
			{
				string[] buddies = line.Split(':');
				// A "done" line ends parsing, and any lines after it are ignored.
				if (buddies[0].Equals("done")) return;            // done with config
                
				//branch on the first character
				char c = line[0];

				// Dispatches on the first char; lines that start with any other letter are
				// skipped.
				switch (c) 
				{
					case 'g': 
						currentGroup = buddies[1];
						break;
					case 'b': 
						// Hashtable.Add throws on a key already present, such as "Bob" and "bob";
						// the throw leaves the rest of the config unread.
						this.buddies.Add(this.normalizeString(buddies[1]), new TOCBuddy (buddies[1], currentGroup));
						break;
					case 'd': 
						this.denyBuddies.Add(buddies[1]);
						break;
					case 'p': 
						// Reuses an existing buddy entry or makes one in the current group, marks
						// it permitted, stores it under the normalized key, and adds the raw name
						// to permitBuddies.
						tb = this.GetBuddy(buddies[1]);
						if (tb == null) tb = new TOCBuddy(buddies[1], currentGroup);
						tb.SetPermissionState(TOCBuddy.PERMISSION_PERMIT);
						this.buddies[this.normalizeString(buddies[1])] = tb;
						this.permitBuddies.Add(buddies[1]);
						break;
					case 'm': 
						// SetPermitMode also sends the mode back to the server, so loading a
						// config writes a frame from the reader thread.
						this.SetPermitMode(int.Parse(buddies[1]));
						break;
				}
			}                
		}
		#endregion

		#region buddy related functions
		public TOCBuddy GetBuddy(string buddyName) 
		{
			// Returns null when the name is absent; a null name throws inside normalizeString.
			return (TOCBuddy)this.buddies[this.normalizeString(buddyName)];
		}

		public Hashtable GetBuddies() 
		{
			// Returns the live table, not a copy, so callers see changes the reader thread makes
			// later.
			return this.buddies;
		}

		public bool IsBuddyOnPermit(string buddyName) 
		{
			// Compares raw names exactly, including case and spaces, because the lists are not
			// normalized.
			return this.permitBuddies.Contains(buddyName);
		}

		public bool IsBuddyOnDeny(string buddyName) 
		{
			return this.denyBuddies.Contains(buddyName);
		}

		public void SetPermitMode(int mode) 
		{
			// Sends first and stores afterwards, so a failed write leaves permitMode unchanged.
			this.sendFlap((byte)FrameType.Data, "toc2_set_pdmode " + mode);
			this.permitMode = mode;
		}

		public int GetPermitMode() 
		{
			return this.permitMode;
		}
		#endregion 






		#region toc2 client functions
		public void SendMessage(string buddy, string message) 
		{					
			// The target name is normalized and the message is escaped and wrapped in quotes so
			// the server reads it as one argument.
			this.sendFlap((byte)FrameType.Data, "toc2_send_im " + this.normalizeString(buddy) + " \"" + this.escapeArg(message) + "\"");
		}

		public void SetAway(string message) 
		{
			this.sendFlap((byte)FrameType.Data, "toc_set_away \"" + this.escapeArg(message) + "\"");
		}

		public void ReturnFromAway() 
		{
			this.sendFlap((byte)FrameType.Data, "toc_set_away \0");
		}

		public void SetCaps(string[] caps) 
		{
			// The caps are joined with single spaces; caps[0] is read without a check, so the
			// array needs at least one element.
			string capString = caps[0];
			for (int i=1; i<caps.Length; i++) capString += " " + caps[i];
			this.sendFlap((byte)FrameType.Data, "toc_set_caps " + capString + "\0");
		}

		/// <summary>
		/// The order is connect, handshake and login, Connected event, then reader thread; each
		/// failure throws IOException, except null arguments.
		/// </summary>
		public void SignOn(string user, string pass) 
		{
			if (!isConnected) 
			{
				// Null credentials return quietly without connecting.
				if (user == null || pass == null) return;

				this.username = user;
				this.password = pass;				

				if (this.ConnectToTOC()) 
				{
					if (this.sendSignonFlap()) 
					{
						this.fireConnected();
						// The thread starts only after Connected has fired, so Connected always
						// comes before any event parsed from incoming frames.
						this.connectionThread = new System.Threading.Thread(new ThreadStart(this.run));
						this.connectionThread.Start();
					} 
					else 
					{
						throw new IOException("Authorization error");
					}
				} 
				else 
				{
					throw new IOException("Error connecting to TOC server");
				}
			} 
			else 
			{
				throw new IOException("You are already connected");
			}
		}

		public bool IsAlive() 
		{
			return this.isConnected;
		}

		private bool ConnectToTOC() 
		{
			// The TcpClient constructor connects at once and throws on failure, and that exception
			// passes out of SignOn.
			this.connection = new TcpClient(this.loginServer, this.loginPort);
			this.stream = connection.GetStream();

			if (this.connection == null || this.stream == null)	return false;
			return true;
		}

		public void SignOff() 
		{
			// The sign-off frame goes out only while connected; clearing isConnected makes run
			// stop after its current blocking read returns.
			if (this.isConnected) this.sendFlap((byte)FrameType.SignOff, "");
			this.username = null;
			this.password = null;
			this.isConnected = false;
		}

		/// <summary>
		/// Each resource is closed and set to null only if present, so repeated calls do nothing.
		/// </summary>
		private void closeConnection() 
		{
			if (this.stream != null) 
			{
				this.stream.Close();
				this.stream = null;
			}

			if (this.connection != null) 
			{
				this.connection.Close();
				this.connection = null;
			}
		}
		#endregion 






		#region oscar protocol handling
		/// <summary>
		/// Returns true only when the server's first frame after login is exactly "SIGN_ON:TOC2.0";
		/// on every failure path it closes the socket and returns false.
		/// </summary>
		private bool sendSignonFlap() 
		{
			try 
			{
				string normname = normalizeString(this.username);

				// The opening text line is sent raw, outside any frame.
				this.writeString("FLAPON\r\n\r\n");
				this.stream.Flush();
				byte[] dummy = new byte[10];
				// The server's 10-byte reply is read and not inspected; ReadExactly throws if the
				// stream ends first.
				stream.ReadExactly(dummy, 0, 10); // Read the dummy(?)
				this.stream.WriteByte((byte)'*');
				// The payload is four bytes 00 00 00 01, a short 1, the name length and the name,
				// so the length field is name length + 8; for "bob" it is 11.
				this.stream.WriteByte((byte)FrameType.SignOn);                
				this.writeShort((short)this.seqNo++);
				this.writeShort((short)(normname.Length + 8));
				this.stream.WriteByte(0);
				this.stream.WriteByte(0);
				this.stream.WriteByte(0);
				this.stream.WriteByte(1);
				this.writeShort(1);
				this.writeShort((short)normname.Length);
				this.writeString(normname);
				this.stream.Flush();

				// The password is sent in roasted form, and the last argument is computed from the
				// first letters of the normalized name and the password.
				string s = string.Format("toc2_login {0} {1} {2} {3} English {4} {5}", this.authorizerServer, this.authorizerPort, normname, this.roast(this.password), this.REVISION, this.magicNumber(normname, this.password));
				this.sendFlap((byte)FrameType.Data, s);

				// A null reply makes Equals throw, and the catch below turns that into a false
				// result.
				s = this.readFlap();
				if (s.Equals("SIGN_ON:TOC2.0"))
				{
					this.sendFlap((byte)FrameType.Data, "toc_init_done");
					this.isConnected = true;
					return true;
				} 
				else if (s.StartsWith("ERROR")) 
				{
					// SignOff clears the stored credentials; no sign-off frame goes out because
					// isConnected is still false here.
					this.SignOff();
					this.closeConnection();
				}
			} 
			catch(Exception e) 
			{
				Console.WriteLine(e.Message);
			}
			this.closeConnection();
			return false;
		}

		/// <summary>
		/// Writes '*', the type, the sequence number, a length of data.Length + 1, the ASCII text
		/// and a trailing zero byte; "toc_init_done" (13 chars) gets length 14. A "\0" that a
		/// caller appends is one more counted char before that zero byte.
		/// </summary>
		protected void sendFlap(byte frameType, string data) 
		{
			this.stream.WriteByte((byte)'*');
			this.stream.WriteByte(frameType);						
			this.writeShort((short)seqNo++);
			this.writeShort((short)(data.Length + 1));
			this.writeString(data);
			this.stream.WriteByte(0);
			this.stream.Flush();
		}

		/// <summary>
		/// Skips the type byte and the sequence number, reads the length, then decodes exactly that
		/// many payload bytes as ASCII.
		/// </summary>
		private string readFlap() 
		{
			string data = null;
			if (this.stream.ReadByte() != '*') 
			{
				return null;
			}

			// ignore the next 3 bytes
			this.stream.ReadByte();
			this.stream.ReadByte();
			this.stream.ReadByte();

			// The two bytes combine high byte first.
			int length = this.readShort();
			byte[] buf = new byte[length];
			// Blocks until all length bytes have arrived, so one call returns one whole frame.
			this.stream.ReadExactly(buf, 0, length);
			data = Enc.GetString(buf, 0, length);
			return data;
		}

		private byte[] getBytes(string s)
		{
			return Enc.GetBytes(s);
		}

		/// <summary>
		/// Big-endian: 300 is written as 0x01 then 0x2C.
		/// </summary>
		private void writeShort(short s) 
		{			
			this.stream.WriteByte((byte)((s >> 8) & 0xFF));
			this.stream.WriteByte((byte)(s & 0xFF));			
		}

		private void writeString(string s) 
		{
			byte[] bytes = this.getBytes(s);
			this.stream.Write(bytes, 0, bytes.Length);
		}

		private short readShort() 
		{			
			// C# evaluates operands left to right, so the first byte read becomes the high byte.
			return (short)((this.stream.ReadByte() << 8) + this.stream.ReadByte());
		}

		/// <summary>
		/// Puts a backslash before each of $ { } [ ] ( ) " and \; for example a"b becomes a\"b.
		/// Null becomes an empty string.
		/// </summary>
		private string escapeArg(string s)
		{
			if (s == null) return "";
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
			{
				if ("${}[]()\"\\".IndexOf(ch) >= 0) sb.Append('\\');
				sb.Append(ch);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Drops spaces and lowercases each char, so "Bob Smith" becomes "bobsmith"; other
		/// whitespace is kept.
		/// </summary>
		protected string normalizeString(string s) 
		{

			string ns = "";
			for (int i = 0; i < s.Length; i++)
				if (s[i] != ' ') ns += Char.ToLower(s[i]);
			return ns;
		}

		/// <summary>
		/// XORs each password char with the key char at i % 7 and appends two or more hex digits;
		/// "ab" gives 0x61^0x54=0x35 and 0x62^0x69=0x0B, so the result is "0x350B".
		/// </summary>
		private string roast(string pass) 
		{
			string rz = "Tic/Toc";
			string z = "";
			string n = "0x";

			for (int i = 0; i < pass.Length; i++) 
			{
				z = String.Format("{0:X}", (pass[i] ^ rz[i % 7]));
				if (z.Length < 2) z = "0" + z;
				n += z;
			}
			return n;
		}

		/// <summary>
		/// Uses only the first char of each argument minus 96; user "bob" and password "cat" give
		/// n1=2 and n2=3, so num=754208, num2=1493024, c=2262624, and the result is 74666592. Empty
		/// strings throw.
		/// </summary>
		private int magicNumber(string user, string pass) 
		{
			int n1  = user[0] - 96;
			int n2  = pass[0] - 96;
			int num = n1 * 7696 + 738816;
			int num2 = n1 * 746512;
			int c = n2 * num;

			return c - num + num2 + 71665152;
		}
		#endregion






		#region listeners
		/// <summary>
		/// A fire loop still running over the old list is not disturbed, because Add changes only
		/// the new copy.
		/// </summary>
		public void AddTOCListener(TOCListener listener) 
		{
			// a copy, so that events being fired go on over the old list
			this.listeners = new ArrayList(this.listeners);
			this.listeners.Add(listener);
		}

		public void RemoveTOCListener(TOCListener listener) 
		{
			// a copy, so that events being fired go on over the old list
			this.listeners = new ArrayList(this.listeners);
			this.listeners.Remove(listener);
		}
		#endregion

		#region more toc2 client functions
		/// <summary>
		/// The fields are joined with spaces without escaping, and only the buddy name is
		/// normalized.
		/// </summary>
		public void ProposeRvous(string buddyName, string uuid, string cookie, string seq, string rip, string pip, string vip, int port, string tlv)
		{
			string stuff = "RVOUS_PROPOSE " + normalizeString(buddyName) +
				" " + uuid + " " + cookie + " " + seq + 
				" " + rip + " " + pip + " " + vip + " " + 
				port + " " + tlv;

			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void CancelRvous(string buddyName, string cookie, string uuid, string tlv)
		{
			string stuff = "toc_rvous_cancel " + 
				normalizeString(buddyName) + " " + cookie + " " +
				uuid + " " + tlv;
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void AcceptRvous(string buddyName, string cookie, string uuid, string tlv)
		{
			string stuff = "toc_rvous_accept " + 
				normalizeString(buddyName) + " " + cookie + " " +
				uuid + " " + tlv;
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		/// <summary>
		/// Both passwords are sent unescaped and separated by a space.
		/// </summary>
		public void ChangePassword(string oldPass, string newPass)
		{
			string stuff = "toc_change_passwd " + 
				oldPass + " " + newPass;
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void SetNameFormat(string name)
		{
			string stuff = "toc_format_nickname \"" + escapeArg(name) + "\"";
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void PermitDrop(string buddyName)
		{
			string stuff = "toc2_remove_permit " + 
				this.normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		/// <summary>
		/// The array overloads send every normalized name in a single frame; an empty array sends
		/// the bare command.
		/// </summary>
		public void PermitDrop(string[] buddyNames)
		{
			string stuff = "toc2_remove_permit";
			for (int i = 0; i < buddyNames.Length; i++)
				stuff += " " + normalizeString(buddyNames[i]);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void DenyDrop(string buddyName)
		{
			string stuff = "toc2_remove_deny " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void DenyDrop(string[] buddyNames)
		{
			string stuff = "toc2_remove_deny";
			for (int i = 0; i < buddyNames.Length; i++)
				stuff += " " + normalizeString(buddyNames[i]);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void PutPermit(string buddyName)
		{
			string stuff = "toc2_add_permit " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void PutPermit(string[] buddyNames)
		{
			string stuff = "toc2_add_permit";
			for (int i = 0; i < buddyNames.Length; i++)
				stuff += " " + normalizeString(buddyNames[i]);

			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void PutDeny(string buddyName)
		{
			string stuff = "toc2_add_deny " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void PutDeny(string[] buddyNames)
		{
			string stuff = "toc2_add_deny";
			for (int i = 0; i < buddyNames.Length; i++)
				stuff += " " + normalizeString(buddyNames[i]);

			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void DropGroup(string groupName)
		{
			string stuff = "toc2_del_group \"" + escapeArg(groupName) + "\"";
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void CreateGroup(string groupName)
		{
			string stuff = "toc2_new_group \"" + escapeArg(groupName) + "\"";
			this.sendFlap((byte)FrameType.Data, stuff + "\0");
		}

		public void SearchDirectory(string first, string middle, string last, string maiden, string city, string state, string country, string email, string webSearch)
		{
			// Null fields become empty strings, which are sent as empty quoted fields so each
			// field keeps its position.
			if (first == null) first = "";
			if (middle == null) middle = "";
			if (last == null) last = "";
			if (maiden == null) maiden = "";
			if (city == null) city = "";
			if (state == null) state = "";
			if (country == null) country = "";
			if (email == null) email = "";
			if (webSearch == null) webSearch = "";

			// The nine fields are escaped, quoted and joined by colons in this fixed order.
			string dirinfo = "toc_dir_search \"" +
				escapeArg(first) + "\":\"" +
				escapeArg(middle) + "\":\"" +
				escapeArg(last) + "\":\"" +
				escapeArg(maiden) + "\":\"" +
				escapeArg(city) + "\":\"" +
				escapeArg(state) + "\":\"" +
				escapeArg(country) + "\":\"" +
				escapeArg(email) + "\":\"" +
				escapeArg(webSearch) + "\"";

			this.sendFlap((byte)FrameType.Data, dirinfo + "\0");
		}

		public void SetDirectoryInfo(string first, string middle, string last, string maiden, string city, string state, string country, string email, string webSearch)
		{
			if (first == null) first = "";
			if (middle == null) middle = "";
			if (last == null) last = "";
			if (maiden == null) maiden = "";
			if (city == null) city = "";
			if (state == null) state = "";
			if (country == null) country = "";
			if (email == null) email = "";
			if (webSearch == null) webSearch = "";

			string dirinfo = "toc_set_dir \"" +
				escapeArg(first) + "\":\"" +
				escapeArg(middle) + "\":\"" +
				escapeArg(last) + "\":\"" +
				escapeArg(maiden) + "\":\"" +
				escapeArg(city) + "\":\"" +
				escapeArg(state) + "\":\"" +
				escapeArg(country) + "\":\"" +
				escapeArg(email) + "\":\"" +
				escapeArg(webSearch) + "\"";

			this.sendFlap((byte)FrameType.Data, dirinfo + "\0");
		}

		public void GetDirectoryInfo(string buddyName)
		{
			string info = "toc_get_dir " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, info + "\0");
		}

		public void GetBuddyInfo(string buddyName)
		{
			string info = "toc_get_info " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, info + "\0");
		}

		public void SetProfile(string info)
		{
			string profInfo = "toc_set_info \"" + escapeArg(info) + "\"";
			this.sendFlap((byte)FrameType.Data, profInfo + "\0");
		}

		public void ReturnFromIdle()
		{
			string toc_stuff = "toc_set_idle 0";
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void SetIdle(int seconds)
		{
			// The number is sent as given, with no range check.
			string toc_stuff = "toc_set_idle " + seconds;
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void AcceptChatInvite(int roomID)
		{
			string toc_stuff = "toc_chat_accept " + roomID;
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void DropChat(int roomID)
		{
			string toc_stuff = "toc_chat_leave " + roomID;
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void SendChatWarning(int roomID, string buddyName, bool anonymous)
		{
			string anon = "norm";
			if (anonymous) anon = "anon";
			string toc_stuff = "toc_chat_evil " + 
				roomID + " " + normalizeString(buddyName) + 
				" " + anon;
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void SendChatWhisper(int roomID, string buddyName, string message)
		{
			string toc_stuff = "toc_chat_whisper " + roomID + 
				" " + normalizeString(buddyName) + 
				" \"" + escapeArg(message) + "\"";
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void SendChatMessage(int roomID, string message)
		{
			string toc_stuff = "toc_chat_send " + roomID + 
				" \"" + escapeArg(message) + "\"";
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void CreateChatRoom(string name)
		{
			// The room name is sent unescaped after the fixed number.
			string toc_stuff = "toc_chat_join 4 " + name;
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void SendChatInvite(string roomId, string buddyName, string message)
		{
			if (message == null) message = "";
			// Fields go in the order room, quoted message, normalized name.
			string toc_stuff = "toc_chat_invite " + 
				roomId + " \"" + 
				escapeArg(message) + "\" " + 
				normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void DropBuddy(string buddyName, string group)
		{
			string toc_stuff = "toc2_remove_buddy " + normalizeString(buddyName) + " \"" + escapeArg(group) + "\"";
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		public void GetBuddyStatus(string buddyName)
		{
			string toc_stuff = "toc_get_status " + normalizeString(buddyName);
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");
		}

		/// <summary>
		/// The group and name go unescaped into a brace block with one line per entry. The local
		/// table is updated right away, before the server confirms, and a later INSERTED2 replaces
		/// the entry.
		/// </summary>
		public void AddBuddy(string buddyName, string group)
		{
			// Add buddy to group
			string toc_stuff = "toc2_new_buddies {g:" + 
				group + "\nb:" + buddyName + "\n}";
			this.sendFlap((byte)FrameType.Data, toc_stuff + "\0");

			// Store buddy in buddies hash
			TOCBuddy tb = new TOCBuddy(buddyName, group);
			this.buddies[this.normalizeString(buddyName)] = tb;
		}
		#endregion






		#region private fire methods
		/// <summary>
		/// Each fire method walks whatever list instance is current when it starts and casts each
		/// element to TOCListener; Connected runs on the SignOn caller's thread, and incoming
		/// events run on the reader thread.
		/// </summary>
		private void fireConnected() 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.Connected();
			}
		}

		private void fireDisconnected() 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.Disconnected();
			}
		}

		private void fireConfigReceived() 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				// Passes the live table, not a snapshot.
				listener.BuddyListReceived(this.GetBuddies());
			}
		}

		private void fireMessageReceived(string buddy, string message, bool isBuddy, bool auto)	
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.MessageReceived(buddy, message, isBuddy, auto);
			}
		}

		private void fireMessageReceived(string buddy, string message, bool isBuddy, bool auto, string language) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.MessageReceived(buddy, message, isBuddy, auto, language);
			}
		}

		private void fireClientEvent(string buddy, int status) 
		{			
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ClientEvent(buddy, status);
			}
		}

		private void fireBart(string buddy, string unknown) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				// parseTocData passes the cookie field as the first argument.
				listener.BuddyArt(buddy, unknown);
			}
		}

		private void fireBuddyAdded(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddyAdded(buddy);
			}
		}

		private void fireBuddyAdded(string buddy, string group) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddyAdded(buddy, group);
			}
		}

		private void fireDenyAdded(string buddy)
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.DenyAdded(buddy);
			}
		}

		private void firePermitAdded(string buddy)
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.PermitAdded(buddy);
			}
		}

		private void fireBuddySignedOn(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddySignedOn(buddy);
			}
		}

		private void fireBuddyAway(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddyAway(buddy);
			}
		}

		private void fireBuddyReturned(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddyReturned(buddy);
			}
		}

		private void fireBuddySignedOff(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddySignedOff(buddy);
			}
		}

		private void fireTocError(int error, string[] args) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.Error(error, args);
			}
		}

		private void fireWarning(string buddy, int amount) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.Warned(buddy, amount);
			}
		}

		private void fireChatJoined(string roomID, string roomName) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ChatroomJoined(roomID, roomName);
			}
		}

		private void fireChatMessageReceived(string roomID, string sender, string message, bool whisper) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ChatroomMessageReceived(roomID, sender, message, whisper);
			}
		}

		private void fireChatMessageReceived(string roomID, string sender, string message, bool whisper, string language, string unknown) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ChatroomMessageReceived(roomID, sender, message, whisper, language, unknown);
			}
		}

		private void fireChatUpdate(string roomID, bool inside, string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				// The listener takes the buddy before the inside flag, the reverse of this
				// method's parameter order.
				listener.ChatroomUpdate(roomID, buddy, inside);
			}
		}

		private void fireChatInvite(string roomID, string roomName, string sender, string message) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ChatroomInvite(roomID, roomName, sender, message);
			}
		}

		private void fireChatDropped(string roomID) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.ChatroomDropped(roomID);
			}
		}

		private void fireUrlReceived(string url) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.UrlReceived(url);
			}
		}

		private void fireDirStatus(int code, string[] args) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.DirStatus(code, args);
			}
		}

		private void fireNickStatus(int code, string[] args) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.NickStatus(code, args);
			}
		}

		private void firePasswordStatus(int code, string[] args) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.AdminPasswordStatus(code, args);
			}
		}

		private void firePause(bool isPaused) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.IsPaused(isPaused);
			}
		}

		private void fireRvousPropose(string buddy, string UUID, string cookie, int seq, string rip, string pip, string vip, string port, string[] tlv) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.RvousPropose(buddy, UUID, cookie, seq, rip, pip, vip, port, tlv);
			}
		}

		private void fireBuddyRemoved(string buddy, string group) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.BuddyDropped(buddy, group);
			}
		}

		private void fireBuddyRemovedFromDeny(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.DenyDropped(buddy);
			}
		}

		private void fireBuddyRemovedFromPermit(string buddy) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.PermitDropped(buddy);
			}
		}

		private void fireGroupRemoved(string group) 
		{
			foreach (Object o in this.listeners) 
			{
				TOCListener listener = (TOCListener)o;
				listener.GroupDropped(group);
			}
		}
		#endregion
		
	}
}
