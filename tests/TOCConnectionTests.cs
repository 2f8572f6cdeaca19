/*
 * xUnit tests that drive real TOCConnection clients against an in-memory TocServer on a loopback
 * port the system picks, with the accounts "Alice Smith" and bob. xUnit builds a new class
 * instance for every test, so each test gets its own server, started in the constructor and
 * stopped in Dispose. Recorder turns each listener callback into a text line through
 * PrintingListener's Print. WaitFor blocks until a matching line arrives and consumes it, so a
 * second wait needs a second event. Tests also inject raw server texts with TocServer.Send to
 * cover forms the server never produces itself, such as T and F flags and the ENC2 messages.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Velverex.Net.CTL;
using Velverex.Net.CTL.Example;
using Velverex.Net.CTL.Stubs;
using Xunit;

namespace Velverex.Net.CTL.Tests
{
	/// <summary>
	/// A connection whose events are kept as text, to be waited for.
	/// </summary>
	public class Recorder : PrintingListener
	{
		public TOCConnection Connection = new TOCConnection();
		private ArrayList lines = new ArrayList();

		/// <summary>
		/// Callbacks may come from a thread other than the test's; the lock guards the list, and
		/// PulseAll wakes a WaitFor blocked in Monitor.Wait.
		/// </summary>
		protected override void Print(string line)
		{
			lock (this.lines)
			{
				this.lines.Add(line);
				Monitor.PulseAll(this.lines);
			}
		}

		/// <summary>
		/// Takes the first event that is the text, or the text and its further arguments.
		/// </summary>
		public string WaitFor(string text)
		{
			// The deadline is five seconds from the call and is checked after every scan that
			// finds nothing.
			DateTime end = DateTime.Now.AddSeconds(5);
			lock (this.lines)
			{
				while (true)
				{
					foreach (string line in this.lines)
					{
						// A line matches when it equals the text or when the text is followed by a
						// space. So "BuddyAdded bob" matches "BuddyAdded bob Friends" but not
						// "BuddyAdded bobby", and the earliest match wins.
						if (line == text || line.StartsWith(text + " "))
						{
							this.lines.Remove(line);
							return line;
						}
					}
					// Past the deadline the assertion throws, listing the lines still unclaimed;
					// throwing also releases the lock.
					Assert.True(DateTime.Now < end, "no event " + text + " in " + string.Join(" | ", this.lines.ToArray()));
					// Waiting releases the lock so Print can add lines; the 100 ms limit makes the
					// loop recheck the deadline even when no event comes.
					Monitor.Wait(this.lines, 100);
				}
			}
		}
	}

	public class TOCConnectionTests : IDisposable
	{
		private TocServer server = new TocServer(new string[] { "Alice Smith:secret", "bob:pw" });

		public TOCConnectionTests()
		{
			// Port 0 lets the system choose a free port; Port reads back the one in use.
			this.server.Start(0);
		}

		public void Dispose()
		{
			this.server.Stop();
		}

		private Recorder signOn(string name, string password)
		{
			Recorder recorder = new Recorder();
			recorder.Connection.LoginServer = "127.0.0.1";
			recorder.Connection.LoginPort = this.server.Port;
			recorder.Connection.AddTOCListener(recorder);
			recorder.Connection.SignOn(name, password);
			// Returning only after the buddy list has arrived means the sign-on exchange is over
			// before the test goes on.
			recorder.WaitFor("BuddyListReceived");
			return recorder;
		}

		private string fetch(string urlEvent)
		{
			HttpClient client = new HttpClient();
			// The event line is "UrlReceived" followed by a path such as /page1. The path is
			// fetched over HTTP from the same port, which the server treats as a page request
			// because it begins with GET.
			return client.GetStringAsync("http://127.0.0.1:" + this.server.Port + urlEvent.Split(' ')[1]).Result;
		}

		[Fact]
		public void SignOnConnectsAndAWrongPasswordIsRefused()
		{
			// the name holds a space, which the sign-on frame's length must leave out
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.WaitFor("Connected");
			Assert.True(alice.Connection.IsAlive());
			Assert.Equal("Alice Smith", alice.Connection.GetUsername());

			TOCConnection wrong = new TOCConnection();
			wrong.LoginServer = "127.0.0.1";
			wrong.LoginPort = this.server.Port;
			// The server answers a wrong password with ERROR:980 and closes the connection; SignOn
			// must throw and leave the connection dead.
			Assert.Throws<IOException>(() => wrong.SignOn("bob", "nope"));
			Assert.False(wrong.IsAlive());

			// a server that sends its frames a byte at a time
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task.Run(delegate()
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				// Swallows the ten bytes the client opens with, the same count TocServer reads as
				// 4 then 6.
				client.GetStream().ReadExactly(new byte[10], 0, 10);
				// Laid out as TocServer.sendFrame builds frames: '*', frame type, two sequence
				// bytes, two length bytes. First comes a type-1 frame with four data bytes, then
				// the header of a type-2 frame whose length, 14, is that of the text concatenated
				// after it.
				byte[] frames = new byte[] { (byte)'*', 1, 0, 0, 0, 4, 0, 0, 0, 1, (byte)'*', 2, 0, 0, 0, 14 };
				foreach (byte b in frames.Concat(Encoding.ASCII.GetBytes("SIGN_ON:TOC2.0")))
				{
					client.GetStream().WriteByte(b);
					// One byte per write with a pause, and NoDelay, so the client must assemble
					// each frame from many short reads.
					Thread.Sleep(10);
				}
			});
			TOCConnection slow = new TOCConnection();
			slow.LoginServer = "127.0.0.1";
			slow.LoginPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			slow.SignOn("bob", "pw");
			Assert.True(slow.IsAlive());
			listener.Stop();
		}

		[Fact]
		public void SignOffAndTheServerGoingAwayDisconnect()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.AddBuddy("bob", "Friends");
			alice.WaitFor("BuddyAdded bob");
			Recorder bob = this.signOn("bob", "pw");
			alice.WaitFor("BuddySignedOn bob");

			bob.Connection.SignOff();
			bob.WaitFor("Disconnected");
			alice.WaitFor("BuddySignedOff bob");
			Assert.False(bob.Connection.IsAlive());

			this.server.Stop();
			alice.WaitFor("Disconnected");
			Assert.False(alice.Connection.IsAlive());
		}

		[Fact]
		public void TheStoredListComesBackAtSignOn()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.AddBuddy("bob", "Friends");
			alice.WaitFor("BuddyAdded bob");
			alice.Connection.AddBuddy("carol", "Work");
			alice.WaitFor("BuddyAdded carol");
			alice.Connection.PutPermit("dave");
			alice.WaitFor("PermitAdded dave");
			// a buddy that is on the permit list too
			alice.Connection.PutPermit("bob");
			alice.WaitFor("PermitAdded bob");
			alice.Connection.PutDeny("erin");
			alice.WaitFor("DenyAdded erin");
			alice.Connection.SetPermitMode(TOCConstants.DENY_SOME);
			alice.Connection.SignOff();
			alice.WaitFor("Disconnected");

			// A fresh sign-on gets the stored list back in CONFIG2: the groups with their buddies,
			// the permit and deny names, and the mode.
			TOCConnection again = this.signOn("Alice Smith", "secret").Connection;
			Assert.Equal("Friends", again.GetBuddy("bob").GetGroup());
			Assert.Equal("Work", again.GetBuddy("carol").GetGroup());
			Assert.True(again.IsBuddyOnPermit("dave"));
			Assert.True(again.IsBuddyOnPermit("bob"));
			// a name on the permit list becomes a buddy
			again.AddBuddy("dave", "Family");
			Assert.Equal("Family", again.GetBuddy("dave").GetGroup());
			Assert.True(again.IsBuddyOnDeny("erin"));
			Assert.Equal(TOCConstants.DENY_SOME, again.GetPermitMode());
		}

		[Fact]
		public void MessagesGoBothWaysAndNotToAnAbsentName()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.AddBuddy("bob", "Friends");
			alice.WaitFor("BuddyAdded bob");
			Recorder bob = this.signOn("bob", "pw");

			bob.Connection.SendMessage("Alice Smith", "hi: (there)");
			// Arguments print as buddy, message, isBuddy, auto. bob is on Alice's list, hence
			// True; Alice is not on bob's list, so her message to him below shows False.
			alice.WaitFor("MessageReceived bob hi: (there) True False");
			alice.Connection.SendMessage("bob", "hello");
			bob.WaitFor("MessageReceived Alice Smith hello False False");
			// the server may send the flag as T or F
			this.server.Send("bob", "IM_IN2:Alice Smith:T:back soon");
			bob.WaitFor("MessageReceived Alice Smith back soon False True");

			alice.Connection.SendMessage("carol", "anyone?");
			// carol has no account, so the server answers ERROR:901 with the name.
			alice.WaitFor("Error 901 carol");
		}

		[Fact]
		public void ABuddysPresenceIsFollowed()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.AddBuddy("bob", "Friends");
			alice.WaitFor("BuddyAdded bob");
			Recorder bob = this.signOn("bob", "pw");
			alice.WaitFor("BuddySignedOn bob");
			TOCBuddy buddy = alice.Connection.GetBuddy("bob");
			// The sign-on time is in Unix seconds, set when bob's first session signed on, so it
			// lies within the last minute.
			Assert.InRange(buddy.GetSignonTime(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());

			// SetIdle takes seconds, and the server keeps 600 / 60 = 10 minutes. The test relies
			// on this update arriving before the away one, so that once BuddyAway is seen the idle
			// value is already 10.
			bob.Connection.SetIdle(600);
			bob.Connection.SetAway("out to lunch");
			alice.WaitFor("BuddyAway bob");
			Assert.Equal(10, buddy.GetIdle());

			bob.Connection.ReturnFromIdle();
			bob.Connection.ReturnFromAway();
			alice.WaitFor("BuddyReturned bob");
			Assert.Equal(0, buddy.GetIdle());

			// the state of a name that is no buddy, and a flag sent as F
			bob.Connection.GetBuddyStatus("Alice Smith");
			bob.WaitFor("BuddySignedOn Alice Smith");
			this.server.Send("Alice Smith", "UPDATE_BUDDY2:bob:F:0:0:0: O:0");
			alice.WaitFor("BuddySignedOff bob");
		}

		[Fact]
		public void BuddyListEditsReachEverySession()
		{
			Recorder bob = this.signOn("bob", "pw");
			Recorder alice = this.signOn("Alice Smith", "secret");
			// A second session of the same account, to check that list edits made in one session
			// reach the other.
			Recorder again = this.signOn("Alice Smith", "secret");
			// its answer shows that the server has taken this session's toc_init_done
			again.Connection.GetBuddyStatus("nobody");
			again.WaitFor("Error 901 nobody");

			alice.Connection.AddBuddy("bob", "Friends");
			alice.WaitFor("BuddyAdded bob");
			// The other session hears of the addition through INSERTED2 and so gets the overload
			// that includes the group.
			again.WaitFor("BuddyAdded bob Friends");
			// the other session learns bob's state only by asking
			again.Connection.GetBuddyStatus("bob");
			again.WaitFor("BuddySignedOn bob");

			alice.Connection.DropBuddy("bob", "Friends");
			alice.WaitFor("BuddyDropped bob Friends");
			alice.Connection.CreateGroup("Work");
			alice.Connection.DropGroup("Work");
			alice.WaitFor("GroupDropped Work");
		}

		[Fact]
		public void PrivacyListsChangeAndADeniedSenderIsRefused()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			Recorder bob = this.signOn("bob", "pw");
			TOCConnection connection = alice.Connection;

			connection.PutPermit("carol");
			connection.PutPermit(new string[] { "dave", "erin" });
			connection.PermitDrop("carol");
			connection.PermitDrop(new string[] { "dave", "erin" });
			connection.PutDeny(new string[] { "carol", "dave" });
			connection.DenyDrop("carol");
			connection.DenyDrop(new string[] { "dave" });
			// Each changed name produces its own INSERTED2 or DELETED2, so there is one event per
			// name. WaitFor searches all recorded lines, so the order here need not match the
			// order of arrival.
			foreach (string line in new string[] { "PermitAdded carol", "PermitAdded dave", "PermitAdded erin", "PermitDropped carol",
				"PermitDropped dave", "PermitDropped erin", "DenyAdded carol", "DenyAdded dave", "DenyDropped carol", "DenyDropped dave" })
				alice.WaitFor(line);
			Assert.False(connection.IsBuddyOnPermit("dave"));

			// In DENY_SOME the server refuses senders on the deny list, so bob's IM gets ERROR:901
			// instead of being delivered.
			connection.SetPermitMode(TOCConstants.DENY_SOME);
			connection.PutDeny("bob");
			alice.WaitFor("DenyAdded bob");
			bob.Connection.SendMessage("Alice Smith", "let me in");
			bob.WaitFor("Error 901 alicesmith");
		}

		[Fact]
		public void ChatRoomsCarryMessagesInvitesAndWarnings()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			Recorder bob = this.signOn("bob", "pw");

			alice.Connection.CreateChatRoom("Lobby");
			// The room id is chosen by the server, so it is read from the event's second field.
			string id = alice.WaitFor("ChatroomJoined").Split(' ')[1];
			alice.WaitFor("ChatroomUpdate " + id + " Alice Smith True");
			alice.Connection.SendChatInvite(id, "bob", "come in");
			bob.WaitFor("ChatroomInvite " + id + " Lobby Alice Smith come in");
			bob.Connection.AcceptChatInvite(int.Parse(id));
			bob.WaitFor("ChatroomJoined " + id + " Lobby");
			alice.WaitFor("ChatroomUpdate " + id + " bob True");

			alice.Connection.SendChatMessage(int.Parse(id), "hello all");
			bob.WaitFor("ChatroomMessageReceived " + id + " Alice Smith hello all False");
			bob.Connection.SendChatWhisper(int.Parse(id), "Alice Smith", "psst");
			alice.WaitFor("ChatroomMessageReceived " + id + " bob psst True");
			this.server.Send("Alice Smith", "CHAT_IN:" + id + ":bob:T:aside");
			alice.WaitFor("ChatroomMessageReceived " + id + " bob aside True");
			this.server.Send("Alice Smith", "CHAT_UPDATE_BUDDY:" + id + ":F:carol");
			alice.WaitFor("ChatroomUpdate " + id + " carol False");
			// A warning that is not anonymous raises bob's level from 0 by 10 and names the
			// warner.
			alice.Connection.SendChatWarning(int.Parse(id), "bob", false);
			bob.WaitFor("Warned Alice Smith 10");

			bob.Connection.DropChat(int.Parse(id));
			bob.WaitFor("ChatroomDropped " + id);
			alice.WaitFor("ChatroomUpdate " + id + " bob False");
		}

		[Fact]
		public void ProfileAndDirectoryAreServedAsUrls()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.SetProfile("I play chess");
			alice.Connection.GetBuddyInfo("Alice Smith");
			Assert.Equal("I play chess", this.fetch(alice.WaitFor("UrlReceived")));

			// Fields one, three and five are set; the search below matches fields three and five
			// case-insensitively, and a search with every field null is answered with DIR_STATUS
			// 1.
			alice.Connection.SetDirectoryInfo("Alice", null, "Smith", null, "Paris", null, null, null, null);
			alice.WaitFor("DirStatus 0");
			alice.Connection.GetDirectoryInfo("Alice Smith");
			Assert.Contains("Paris", this.fetch(alice.WaitFor("UrlReceived")));
			alice.Connection.SearchDirectory(null, null, "smith", null, "paris", null, null, null, null);
			Assert.Contains("Alice Smith", this.fetch(alice.WaitFor("UrlReceived")));
			alice.Connection.SearchDirectory(null, null, null, null, null, null, null, null, null);
			alice.WaitFor("DirStatus 1");
		}

		[Fact]
		public void PasswordAndNameFormatChange()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			alice.Connection.ChangePassword("wrong", "other");
			alice.WaitFor("AdminPasswordStatus 1");
			alice.Connection.ChangePassword("secret", "newer");
			alice.WaitFor("AdminPasswordStatus 0");
			// The new format must normalize to the same name. "Bob" does not and is refused with
			// status 1; "ALICE smith" becomes alicesmith and is accepted.
			alice.Connection.SetNameFormat("Bob");
			alice.WaitFor("NickStatus 1");
			alice.Connection.SetNameFormat("ALICE smith");
			alice.WaitFor("NickStatus 0");

			// Sign-on looks names up with spaces dropped and case folded, and the password change
			// has taken effect.
			Assert.True(this.signOn("alicesmith", "newer").Connection.IsAlive());
		}

		[Fact]
		public void RendezvousIsProposedAndAnswered()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			Recorder bob = this.signOn("bob", "pw");

			alice.Connection.ProposeRvous("bob", TOCConstants.CAP_FILE_TRANSFER, "cookie1", "3", "127.0.0.1", "127.0.0.2", "127.0.0.3", 4443, "tlvdata");
			string line = bob.WaitFor("RvousPropose Alice Smith " + TOCConstants.CAP_FILE_TRANSFER + " cookie1 3 127.0.0.1 127.0.0.2 127.0.0.3 4443");
			// The tlv data is joined after the port, so only the end of the line is checked.
			Assert.EndsWith("tlvdata", line);

			// For accept and cancel the server only checks that the name is online, so an absent
			// name gets ERROR:901 and nothing else.
			alice.Connection.AcceptRvous("carol", "cookie1", TOCConstants.CAP_FILE_TRANSFER, "tlvdata");
			alice.WaitFor("Error 901 carol");
			alice.Connection.CancelRvous("carol", "cookie1", TOCConstants.CAP_FILE_TRANSFER, "tlvdata");
			alice.WaitFor("Error 901 carol");
		}

		[Fact]
		public void NoticesFromOtherClientsAndTheServerArrive()
		{
			Recorder alice = this.signOn("Alice Smith", "secret");
			this.server.Send("Alice Smith", "CLIENT_EVENT2:bob:2");
			alice.WaitFor("ClientEvent bob 2");
			this.server.Send("Alice Smith", "BART2:bob:1:abcd");
			Assert.EndsWith("1:abcd", alice.WaitFor("BuddyArt bob"));
			this.server.Send("Alice Smith", "PAUSE");
			alice.WaitFor("IsPaused True");
			this.server.Send("Alice Smith", "SIGN_ON:TOC2.0");
			alice.WaitFor("IsPaused False");
			this.server.Send("Alice Smith", "IM_IN_ENC2:bob:False:0:0:0:0:0:fr:bonjour");
			alice.WaitFor("MessageReceived bob bonjour False False fr");
			this.server.Send("Alice Smith", "IM_IN_ENC2:bob:T:0:0:0:0:0:fr:absent");
			alice.WaitFor("MessageReceived bob absent False True fr");
			this.server.Send("Alice Smith", "CHAT_IN_ENC2:7:bob:False:A:fr:salut");
			// Of CHAT_IN_ENC2's fields, the language fr prints before the field A, which fills the
			// unknown argument.
			alice.WaitFor("ChatroomMessageReceived 7 bob salut False fr A");
			this.server.Send("Alice Smith", "CHAT_IN_ENC2:7:bob:T:A:fr:psst");
			alice.WaitFor("ChatroomMessageReceived 7 bob psst True fr A");
		}
	}
}
