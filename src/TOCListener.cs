/*
 * Declares the callbacks that an implementing class receives for connection changes, messages,
 * buddy, permit and deny list changes, chat rooms, errors and status replies. Several callbacks
 * come in two overloads, one with extra string arguments, and an implementer must provide both
 * because an interface requires every member.
 */
using System.Collections;

namespace Velverex.Net.CTL
{
    public interface TOCListener
    {
        void Connected();

        void Disconnected();

        /// <summary>
        /// The Hashtable is untyped, so its keys and values reach the implementer as object and
        /// must be cast before use.
        /// </summary>
        void BuddyListReceived(Hashtable buddies);

        void MessageReceived(string buddy, string message, bool isBuddy, bool auto);

        void MessageReceived(string buddy, string message, bool isBuddy, bool auto, string language);

        void ClientEvent(string buddy, int status);

        void BuddyArt(string buddy, string unknown);

        void BuddySignedOn(string buddy);

        void BuddySignedOff(string buddy);

        void BuddyAway(string buddy);

        void BuddyReturned(string buddy);

        void BuddyAdded(string buddy);

        void BuddyAdded(string buddy, string group);

        void DenyAdded(string buddy);

        void PermitAdded(string buddy);

        void BuddyDropped(string name, string group);

        void DenyDropped(string name);

        void PermitDropped(string name);

        void GroupDropped(string group);

        /// <summary>
        /// The error code and its arguments arrive separately, and the interface does not fix how
        /// many strings the array holds.
        /// </summary>
        void Error(int error, string[] args);

        void ChatroomJoined(string chatroomID, string chatroomName);

        void ChatroomMessageReceived(string chatroomID, string sender, string message, bool whisper);

        void ChatroomMessageReceived(string chatroomID, string sender, string message, bool whisper, string language, string unknown);

        void ChatroomUpdate(string chatroomID, string buddy, bool inside);

        void ChatroomInvite(string chatroomID, string chatroomName, string sender, string message);

        void ChatroomDropped(string chatroomID);

        void AdminFormatStatus(int code, string[] args);

        void AdminPasswordStatus(int code, string[] args);

        void UrlReceived(string url);

        void DirStatus(int status, string[] args);

        void NickStatus(int status, string[] args);

        void Warned(string buddy, int amount);

        void IsPaused(bool state);

        /// <summary>
        /// Every value except seq arrives as a string, including the port, so any numeric use needs
        /// parsing first.
        /// </summary>
        void RvousPropose(string buddy, string UUID, string cookie, int seq, string rip, string pip, string vip, string port, string[] tlv);
    }
}
