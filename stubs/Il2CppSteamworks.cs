// Stand-in for the Steam client (Steamworks.NET as the game's IL2CPP build names it): lobbies kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace Il2CppSteamworks
{
    public record struct CSteamID(ulong m_SteamID)
    {
        public override string ToString() => m_SteamID.ToString();
    }

    public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1 }

    public struct LobbyCreated_t { public ulong m_ulSteamIDLobby; }

    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }

    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; }

    public class Callback<T>
    {
        private Callback() { }

        public static Callback<T> Create(Action<T> func)
        {
            SteamMatchmaking.callbacks.Add(func);
            return new Callback<T>();
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// A fixed id of 1, where Steamworks returns the signed-in user's id.
        /// </summary>
        public static CSteamID GetSteamID() => new(1);
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) =>
            Console.WriteLine($"[Steam] invite dialog for lobby {steamIDLobby}");
    }

    public static class SteamMatchmaking
    {
        private class SteamLobby
        {
            public CSteamID owner;
            public int limit;
            public readonly List<CSteamID> members = new();
            public readonly Dictionary<string, string> data = new();
        }

        internal static readonly List<Delegate> callbacks = new();
        private static readonly Dictionary<CSteamID, SteamLobby> lobbies = new();
        private static readonly SteamLobby none = new();
        private static ulong lastLobby;

        internal static void Reset()
        {
            callbacks.Clear();
            lobbies.Clear();
            lastLobby = 1000;
        }

        private static SteamLobby Find(CSteamID steamIDLobby) => lobbies.GetValueOrDefault(steamIDLobby, none);

        private static void Post<T>(T result)
        {
            foreach (Action<T> callback in callbacks.OfType<Action<T>>().ToList())
                callback(result);
        }

        /// <summary>
        /// Ignores the lobby type and runs the callbacks at once, created and then entered, whereas
        /// Steamworks returns a call handle and delivers results later through
        /// SteamAPI.RunCallbacks.
        /// </summary>
        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            CSteamID lobby = CreateLobby(SteamUser.GetSteamID(), cMaxMembers);
            Post(new LobbyCreated_t { m_ulSteamIDLobby = lobby.m_SteamID });
            Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID });
        }

        // A lobby that a friend creates: the player gets no callback.
        public static CSteamID CreateLobby(CSteamID owner, int cMaxMembers)
        {
            CSteamID lobby = new(++lastLobby);
            lobbies[lobby] = new SteamLobby { owner = owner, limit = cMaxMembers, members = { owner } };
            return lobby;
        }

        public static void JoinLobby(CSteamID steamIDLobby) => JoinLobby(steamIDLobby, SteamUser.GetSteamID());

        // A user joins: the player, or a friend, whom the player sees arrive in a lobby the player is in.
        public static void JoinLobby(CSteamID steamIDLobby, CSteamID user)
        {
            if (!lobbies.TryGetValue(steamIDLobby, out SteamLobby lobby)) return;
            if (lobby.members.Count >= lobby.limit)
            {
                Console.WriteLine($"[Steam] lobby {steamIDLobby} is full");
                return;
            }
            lobby.members.Add(user);
            if (user == SteamUser.GetSteamID())
                Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
            else if (lobby.members.Contains(SteamUser.GetSteamID()))
                Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
        }

        public static void LeaveLobby(CSteamID steamIDLobby) => Find(steamIDLobby).members.Remove(SteamUser.GetSteamID());

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => Find(steamIDLobby).data.GetValueOrDefault(pchKey, "");

        /// <summary>
        /// Any caller may set data here, whereas Steam lets only the lobby's owner set lobby data.
        /// </summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (!lobbies.TryGetValue(steamIDLobby, out SteamLobby lobby)) return false;
            lobby.data[pchKey] = pchValue;
            return true;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby) => Find(steamIDLobby).members.Count;

        public static int GetLobbyMemberLimit(CSteamID steamIDLobby) => Find(steamIDLobby).limit;

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) => Find(steamIDLobby).members[iMember];

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => Find(steamIDLobby).owner;

        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, Il2CppStructArray<byte> pvMsgBody, int cubMsgBody)
        {
            Console.WriteLine($"[Steam] chat in lobby {steamIDLobby}: {Encoding.ASCII.GetString(pvMsgBody.items, 0, cubMsgBody)}");
            return true;
        }
    }
}
