// Stand-in for the TOC2 server that Velverex.Net.CTL was written for, which can no longer be
// reached. It does the server's work in memory on 127.0.0.1 (accounts, sessions, buddy lists,
// privacy, presence, messages, chat rooms, profiles, directory), as read off the client's own code.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Velverex.Net.CTL.Stubs
{
	public class TocServer
	{
		#region Properties
		private TcpListener listener = null;
		// accounts by normalized name, the signed-on sessions, chat rooms by id
		private Hashtable accounts = new Hashtable();
		private ArrayList sessions = new ArrayList();
		private Hashtable rooms = new Hashtable();
		private int lastRoomID = 0;
		// texts served over HTTP, by the url handed out in GOTO_URL
		private Hashtable pages = new Hashtable();
		private ASCIIEncoding Enc = new ASCIIEncoding();

		private class Account
		{
			public string Name;
			public string Password;
			public int Mode = 1;
			public ArrayList Groups = new ArrayList();
			// group name -> ArrayList of buddy names
			public Hashtable Buddies = new Hashtable();
			public ArrayList Permit = new ArrayList();
			public ArrayList Deny = new ArrayList();
			public bool Away;
			public int Idle;
			public int Warning;
			public long SignonTime;
			public string Profile = "";
			public string[] Directory = new string[9];
		}

		private class Session
		{
			public Account Account;
			public TcpClient Connection;
			public NetworkStream Stream;
			public int SeqNo;
			public string Caps;
		}

		private class Room
		{
			public string Name;
			public ArrayList Members = new ArrayList();
		}
		#endregion

		/// <summary>
		/// Accounts as NAME:PASSWORD.
		/// </summary>
		public TocServer(string[] accounts)
		{
			foreach (string entry in accounts)
			{
				Account account = new Account();
				account.Name = entry.Substring(0, entry.IndexOf(':'));
				account.Password = entry.Substring(entry.IndexOf(':') + 1);
				this.accounts[this.normalizeString(account.Name)] = account;
			}
		}

		public static void Main(string[] args)
		{
			int port = 5190;
			ArrayList accounts = new ArrayList();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else accounts.Add(args[i]);
			}
			TocServer server = new TocServer((string[])accounts.ToArray(typeof(string)));
			server.Start(port);
			Console.WriteLine("TOC2 stand-in listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		#region start and stop
		public int Port
		{
			get
			{
				return ((IPEndPoint)this.listener.LocalEndpoint).Port;
			}
		}

		public void Start(int port)
		{
			this.listener = new TcpListener(IPAddress.Loopback, port);
			this.listener.Start();
			Thread thread = new Thread(new ThreadStart(this.acceptLoop));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			lock (this)
			{
				this.listener.Stop();
				foreach (Session session in this.sessions) session.Connection.Close();
			}
		}

		private void acceptLoop()
		{
			try
			{
				while (true)
				{
					Thread thread = new Thread(new ParameterizedThreadStart(this.serve));
					thread.IsBackground = true;
					thread.Start(this.listener.AcceptTcpClient());
				}
			}
			catch (Exception)
			{
				// stopped
			}
		}
		#endregion

		/// <summary>
		/// Sends a text to every session of a signed-on name, as the server itself would.
		/// </summary>
		public void Send(string name, string text)
		{
			lock (this)
			{
				this.sendAll(this.find(name), text);
			}
		}

		#region connections
		private void serve(object client)
		{
			TcpClient connection = (TcpClient)client;
			NetworkStream stream = connection.GetStream();
			Session session = new Session();
			session.Connection = connection;
			session.Stream = stream;
			try
			{
				if (this.Enc.GetString(this.readBytes(stream, 4)) == "GET ")
				{
					this.servePage(stream);
					return;
				}
				this.readBytes(stream, 6);
				this.sendFrame(session, 1, new byte[] { 0, 0, 0, 1 });
				while (true)
				{
					byte[] header = this.readBytes(stream, 6);
					if (header[0] != '*') break;
					byte[] data = this.readBytes(stream, (header[4] << 8) | header[5]);
					if (header[1] == 4) break;
					if (header[1] != 2) continue;
					string command = this.Enc.GetString(data).TrimEnd('\0');
					lock (this)
					{
						Console.WriteLine((session.Account == null ? "?" : session.Account.Name) + ": " + command);
						if (!this.handle(session, command)) break;
					}
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException)) Console.WriteLine(e);
			}
			finally
			{
				lock (this)
				{
					this.endSession(session);
				}
				connection.Close();
			}
		}

		private void servePage(NetworkStream stream)
		{
			string url = this.readLine(stream).Split(' ')[0];
			while (this.readLine(stream).Length > 0)
			{
				// skip the request's headers
			}
			string text;
			lock (this)
			{
				text = (string)this.pages[url];
			}
			string answer = "HTTP/1.0 404 Not Found\r\n\r\n";
			if (text != null) answer = "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\n\r\n" + text;
			byte[] bytes = this.Enc.GetBytes(answer);
			stream.Write(bytes, 0, bytes.Length);
		}

		private string readLine(NetworkStream stream)
		{
			string line = "";
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n') line += (char)b;
			return line.TrimEnd('\r');
		}

		private byte[] readBytes(NetworkStream stream, int count)
		{
			byte[] buffer = new byte[count];
			for (int done = 0; done < count; )
			{
				int read = stream.Read(buffer, done, count - done);
				if (read == 0) throw new EndOfStreamException();
				done += read;
			}
			return buffer;
		}

		private void sendFrame(Session session, int frameType, byte[] data)
		{
			byte[] frame = new byte[data.Length + 6];
			frame[0] = (byte)'*';
			frame[1] = (byte)frameType;
			frame[2] = (byte)(session.SeqNo >> 8);
			frame[3] = (byte)session.SeqNo;
			frame[4] = (byte)(data.Length >> 8);
			frame[5] = (byte)data.Length;
			data.CopyTo(frame, 6);
			session.SeqNo = (session.SeqNo + 1) & 0xffff;
			try
			{
				session.Stream.Write(frame, 0, frame.Length);
			}
			catch (Exception e)
			{
				// its own thread ends that session
				Console.WriteLine(e.Message);
			}
		}

		private void send(Session session, string text)
		{
			this.sendFrame(session, 2, this.Enc.GetBytes(text));
		}

		private void sendAll(Account account, string text)
		{
			foreach (Session session in this.sessionsOf(account)) this.send(session, text);
		}
		#endregion

		#region commands
		/// <summary>
		/// Carries out one command; false closes the connection.
		/// </summary>
		private bool handle(Session session, string command)
		{
			string[] words = this.splitArgs(command);
			Account me = session.Account;
			Account other;
			Room room;
			switch (words[0])
			{
				case "toc2_login":
					other = this.find(words[3]);
					// This stub checks only the name and the unroasted password and ignores the
					// rest of the login line, including the code derived from name and password,
					// which the TOC2 server checks and refuses when it is wrong.
					if (other == null || this.unroast(words[4]) != other.Password)
					{
						this.send(session, "ERROR:980");
						return false;
					}
					if (!this.isOnline(other)) other.SignonTime = (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
					session.Account = other;
					this.sessions.Add(session);
					this.send(session, "SIGN_ON:TOC2.0");
					this.send(session, this.config(other));
					break;
				case "toc_init_done":
					this.announce(me);
					foreach (string group in me.Groups)
					{
						foreach (string buddy in (ArrayList)me.Buddies[group]) this.sendStatus(session, buddy);
					}
					break;
				case "toc2_send_im":
					other = this.reach(session, words[1], true);
					if (other != null && this.allows(other, me)) this.sendAll(other, "IM_IN2:" + me.Name + ":False:" + words[2]);
					else if (other != null) this.send(session, "ERROR:901:" + words[1]);
					break;
				case "toc_set_away":
					me.Away = words.Length > 1;
					this.announce(me);
					break;
				case "toc_set_idle":
					me.Idle = int.Parse(words[1]) / 60;
					this.announce(me);
					break;
				case "toc_set_caps":
					session.Caps = command.Substring(words[0].Length).Trim();
					break;
				case "toc_get_status":
					other = this.reach(session, words[1], false);
					if (other != null) this.send(session, this.status(other));
					break;
				case "toc2_new_buddies":
					this.newBuddies(session, command.Substring(command.IndexOf('{') + 1).TrimEnd('}'));
					break;
				case "toc2_remove_buddy":
					if (me.Buddies[words[2]] != null) this.removeName((ArrayList)me.Buddies[words[2]], words[1]);
					this.sendAll(me, "DELETED2:b:" + words[1] + ":" + words[2]);
					break;
				case "toc2_new_group":
					this.addGroup(me, words[1]);
					this.sendAll(me, "INSERTED2:g:" + words[1]);
					break;
				case "toc2_del_group":
					if (me.Buddies[words[1]] == null) break;
					foreach (string buddy in (ArrayList)me.Buddies[words[1]]) this.sendAll(me, "DELETED2:b:" + buddy + ":" + words[1]);
					me.Groups.Remove(words[1]);
					me.Buddies.Remove(words[1]);
					this.sendAll(me, "DELETED2:g:" + words[1]);
					break;
				case "toc2_add_permit":
				case "toc2_add_deny":
				case "toc2_remove_permit":
				case "toc2_remove_deny":
					ArrayList list = words[0].EndsWith("permit") ? me.Permit : me.Deny;
					bool adding = words[0].StartsWith("toc2_add");
					string change = (adding ? "INSERTED2:" : "DELETED2:") + (list == me.Permit ? "p:" : "d:");
					for (int i = 1; i < words.Length; i++)
					{
						this.removeName(list, words[i]);
						if (adding) list.Add(words[i]);
						this.sendAll(me, change + words[i]);
					}
					break;
				case "toc2_set_pdmode":
					me.Mode = int.Parse(words[1]);
					break;
				case "toc_chat_join":
					// toc_chat_join EXCHANGE ROOM NAME: the rest of the line is the name
					string name = command.Substring(command.IndexOf(' ', words[0].Length + 1) + 1);
					int roomID = 0;
					foreach (DictionaryEntry entry in this.rooms)
					{
						if (((Room)entry.Value).Name.ToLower() == name.ToLower()) roomID = (int)entry.Key;
					}
					if (roomID == 0)
					{
						roomID = ++this.lastRoomID;
						room = new Room();
						room.Name = name;
						this.rooms[roomID] = room;
					}
					this.joinRoom(session, roomID);
					break;
				case "toc_chat_accept":
					this.joinRoom(session, int.Parse(words[1]));
					break;
				case "toc_chat_send":
				case "toc_chat_whisper":
					room = (Room)this.rooms[int.Parse(words[1])];
					if (room == null) break;
					bool whisper = words[0] == "toc_chat_whisper";
					foreach (Session member in room.Members)
					{
						if (!whisper || this.normalizeString(member.Account.Name) == this.normalizeString(words[2]))
							this.send(member, "CHAT_IN:" + words[1] + ":" + me.Name + ":" + (whisper ? "True:" : "False:") + words[words.Length - 1]);
					}
					break;
				case "toc_chat_invite":
					room = (Room)this.rooms[int.Parse(words[1])];
					other = this.reach(session, words[3], true);
					if (room != null && other != null) this.sendAll(other, "CHAT_INVITE:" + room.Name + ":" + me.Name + ":" + words[2] + ":" + words[1]);
					break;
				case "toc_chat_evil":
					other = this.reach(session, words[2], true);
					if (other == null) break;
					other.Warning = Math.Min(100, other.Warning + 10);
					this.sendAll(other, "EVILED:" + other.Warning + ":" + (words[3] == "anon" ? "" : me.Name));
					this.announce(other);
					break;
				case "toc_chat_leave":
					this.leaveRoom(session, int.Parse(words[1]), true);
					break;
				case "toc_set_info":
					me.Profile = words[1];
					break;
				case "toc_get_info":
					other = this.reach(session, words[1], false);
					if (other != null) this.send(session, this.page("Profile", other.Profile));
					break;
				case "toc_set_dir":
					Array.Copy(words, 1, me.Directory, 0, 9);
					this.send(session, "DIR_STATUS:0:");
					break;
				case "toc_get_dir":
					other = this.reach(session, words[1], false);
					if (other != null) this.send(session, this.page("Directory", other.Name + "\n" + string.Join("\n", other.Directory)));
					break;
				case "toc_dir_search":
					this.searchDirectory(session, words);
					break;
				case "toc_change_passwd":
					bool right = words[1] == me.Password;
					if (right) me.Password = words[2];
					this.send(session, "ADMIN_PASSWD_STATUS:" + (right ? "0" : "1"));
					break;
				case "toc_format_nickname":
					right = this.normalizeString(words[1]) == this.normalizeString(me.Name);
					if (right) me.Name = words[1];
					this.send(session, "ADMIN_NICK_STATUS:" + (right ? "0" : "1"));
					break;
				case "RVOUS_PROPOSE":
					other = this.reach(session, words[1], true);
					if (other != null) this.sendAll(other, "RVOUS_PROPOSE:" + me.Name + ":" + string.Join(":", words, 2, words.Length - 2));
					break;
				case "toc_rvous_accept":
				case "toc_rvous_cancel":
					this.reach(session, words[1], true);
					break;
			}
			return true;
		}

		private void newBuddies(Session session, string list)
		{
			Account me = session.Account;
			string group = "";
			foreach (string line in list.Split('\n'))
			{
				if (line.StartsWith("g:"))
				{
					group = line.Substring(2);
					this.addGroup(me, group);
				}
				else if (line.StartsWith("b:"))
				{
					string buddy = line.Substring(2);
					ArrayList buddies = (ArrayList)me.Buddies[group];
					this.removeName(buddies, buddy);
					buddies.Add(buddy);
					this.send(session, "NEW_BUDDY_REPLY2:" + buddy + ":added");
					foreach (Session other in this.sessionsOf(me))
					{
						if (other != session) this.send(other, "INSERTED2:b:" + buddy + ":" + buddy + ":" + group);
					}
					this.sendStatus(session, buddy);
				}
			}
		}

		private void searchDirectory(Session session, string[] words)
		{
			if (string.Join("", words, 1, 9).Length == 0)
			{
				this.send(session, "DIR_STATUS:1:No search fields given");
				return;
			}
			string found = "";
			foreach (Account account in this.accounts.Values)
			{
				bool match = true;
				for (int i = 0; i < 9; i++)
				{
					if (words[i + 1].Length > 0 && words[i + 1].ToLower() != ("" + account.Directory[i]).ToLower()) match = false;
				}
				if (match) found += account.Name + "\n";
			}
			this.send(session, this.page("Search", found));
		}

		private void joinRoom(Session session, int roomID)
		{
			Room room = (Room)this.rooms[roomID];
			if (room == null) return;
			room.Members.Add(session);
			string names = "";
			foreach (Session member in room.Members)
			{
				names += ":" + member.Account.Name;
				if (member != session) this.send(member, "CHAT_UPDATE_BUDDY:" + roomID + ":True:" + session.Account.Name);
			}
			this.send(session, "CHAT_JOIN:" + roomID + ":" + room.Name);
			this.send(session, "CHAT_UPDATE_BUDDY:" + roomID + ":True" + names);
		}

		private void leaveRoom(Session session, int roomID, bool asked)
		{
			Room room = (Room)this.rooms[roomID];
			if (room == null || !room.Members.Contains(session)) return;
			room.Members.Remove(session);
			if (asked) this.send(session, "CHAT_LEFT:" + roomID);
			foreach (Session member in room.Members) this.send(member, "CHAT_UPDATE_BUDDY:" + roomID + ":False:" + session.Account.Name);
			if (room.Members.Count == 0) this.rooms.Remove(roomID);
		}

		private void endSession(Session session)
		{
			if (!this.sessions.Contains(session)) return;
			this.sessions.Remove(session);
			foreach (int roomID in new ArrayList(this.rooms.Keys)) this.leaveRoom(session, roomID, false);
			if (!this.isOnline(session.Account)) this.announce(session.Account);
		}
		#endregion

		#region accounts
		private string config(Account account)
		{
			string config = "CONFIG2:m:" + account.Mode;
			foreach (string group in account.Groups)
			{
				config += "\ng:" + group;
				foreach (string buddy in (ArrayList)account.Buddies[group]) config += "\nb:" + buddy;
			}
			foreach (string name in account.Permit) config += "\np:" + name;
			foreach (string name in account.Deny) config += "\nd:" + name;
			return config + "\ndone:";
		}

		private void addGroup(Account account, string group)
		{
			if (account.Buddies[group] != null) return;
			account.Groups.Add(group);
			account.Buddies[group] = new ArrayList();
		}

		private Account find(string name)
		{
			return (Account)this.accounts[this.normalizeString(name)];
		}

		private ArrayList sessionsOf(Account account)
		{
			ArrayList found = new ArrayList();
			foreach (Session session in this.sessions)
			{
				if (session.Account == account) found.Add(session);
			}
			return found;
		}

		private bool isOnline(Account account)
		{
			return this.sessionsOf(account).Count > 0;
		}

		/// <summary>
		/// The account of a name, online when asked; else the asker gets ERROR:901.
		/// </summary>
		private Account reach(Session session, string name, bool online)
		{
			Account account = this.find(name);
			if (account != null && (!online || this.isOnline(account))) return account;
			this.send(session, "ERROR:901:" + name);
			return null;
		}

		private string status(Account account)
		{
			return "UPDATE_BUDDY2:" + account.Name + ":" + (this.isOnline(account) ? "True" : "False") + ":" + account.Warning + ":" +
				account.SignonTime + ":" + account.Idle + ":" + (account.Away ? " OU" : " O") + ":0";
		}

		/// <summary>
		/// Tells a session the state of a name that is online and allows it.
		/// </summary>
		private void sendStatus(Session session, string name)
		{
			Account account = this.find(name);
			if (account != null && this.isOnline(account) && this.allows(account, session.Account)) this.send(session, this.status(account));
		}

		/// <summary>
		/// Tells the account's state to every online user who lists it as a buddy and whom it allows.
		/// </summary>
		private void announce(Account account)
		{
			string status = this.status(account);
			foreach (Session session in this.sessions)
			{
				if (this.hasBuddy(session.Account, account.Name) && this.allows(account, session.Account)) this.send(session, status);
			}
		}

		private bool hasBuddy(Account owner, string name)
		{
			foreach (ArrayList buddies in owner.Buddies.Values)
			{
				if (this.indexOf(buddies, name) >= 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the owner's privacy mode lets the user reach it.
		/// </summary>
		private bool allows(Account owner, Account user)
		{
			switch (owner.Mode)
			{
				case 2:
					return false;
				case 3:
					return this.indexOf(owner.Permit, user.Name) >= 0;
				case 4:
					return this.indexOf(owner.Deny, user.Name) < 0;
				case 5:
					return this.hasBuddy(owner, user.Name);
			}
			return true;
		}

		private string page(string window, string text)
		{
			string url = "/page" + (this.pages.Count + 1);
			this.pages[url] = text;
			return "GOTO_URL:" + window + ":" + url;
		}
		#endregion

		#region text
		private int indexOf(ArrayList names, string name)
		{
			for (int i = 0; i < names.Count; i++)
			{
				if (this.normalizeString((string)names[i]) == this.normalizeString(name)) return i;
			}
			return -1;
		}

		private void removeName(ArrayList names, string name)
		{
			int i = this.indexOf(names, name);
			if (i >= 0) names.RemoveAt(i);
		}

		private string normalizeString(string s)
		{
			return s.Replace(" ", "").ToLower();
		}

		/// <summary>
		/// Undoes the client's password roast: "0x", then each char XOR "Tic/Toc" in hex.
		/// </summary>
		private string unroast(string roasted)
		{
			string pass = "";
			for (int i = 0; i < (roasted.Length - 2) / 2; i++)
				pass += (char)(Convert.ToInt32(roasted.Substring(2 + i * 2, 2), 16) ^ "Tic/Toc"[i % 7]);
			return pass;
		}

		/// <summary>
		/// Splits a command at spaces, and at ':' between quoted fields; quoted text loses its
		/// quotes and the client's backslashes.
		/// </summary>
		private string[] splitArgs(string command)
		{
			ArrayList words = new ArrayList();
			StringBuilder word = null;
			bool quoted = false;
			for (int i = 0; i < command.Length; i++)
			{
				char c = command[i];
				if (quoted && c == '\\' && i + 1 < command.Length) word.Append(command[++i]);
				else if (c == '"')
				{
					if (quoted) words.Add(word.ToString());
					word = quoted ? null : new StringBuilder();
					quoted = !quoted;
				}
				else if (!quoted && (c == ' ' || c == ':'))
				{
					if (word != null) words.Add(word.ToString());
					word = null;
				}
				else
				{
					if (word == null) word = new StringBuilder();
					word.Append(c);
				}
			}
			if (word != null) words.Add(word.ToString());
			return (string[])words.ToArray(typeof(string));
		}
		#endregion
	}
}
