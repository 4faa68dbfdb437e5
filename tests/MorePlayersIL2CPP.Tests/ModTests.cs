using System;
using System.IO;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.UI.Multiplayer;
using Il2CppSteamworks;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MorePlayersIL2CPP.Tests
{
    // The mod is loaded once, from its file, as the game loads it; each test starts on a fresh main menu.
    public abstract class GameTest
    {
        protected static readonly string LoadLog;
        protected readonly StringWriter Output = new();
        protected readonly LobbyInterface Screen;

        static GameTest()
        {
            var log = new StringWriter();
            Console.SetOut(log);
            // A static constructor runs once, before the first test object exists, so the mod is
            // created, patched in and initialized a single time.
            MelonMod.Load(Path.Combine(AppContext.BaseDirectory, "MorePlayersIL2CPP.dll"));
            LoadLog = log.ToString();
        }

        protected GameTest()
        {
            Console.SetOut(Output);
            // Comes after SetOut so that anything printed while the new menu is built lands in
            // this test's Output rather than the last one's.
            Screen = Scene.LoadMainMenu();
        }

        protected static Lobby Lobby => Singleton<Lobby>.Instance;

        protected string Log => Output.ToString();

        /// <summary>
        /// Friends get ids 100, 101 and so on; each join posts a LobbyChatUpdate_t, which refreshes
        /// Players and the screen. Joins past the member limit only print that the lobby is full.
        /// </summary>
        protected static void FriendsJoin(int count)
        {
            for (int i = 0; i < count; i++)
                SteamMatchmaking.JoinLobby(Lobby.LobbySteamID, new CSteamID((ulong)(100 + i)));
        }

        /// <summary>
        /// The owner overload posts no callback, so Lobby learns of the lobby only when the player
        /// joins it, and as a client, since the owner is 99, not the player's 1.
        /// </summary>
        protected static CSteamID EnterFriendsLobby(bool hostLoading)
        {
            CSteamID lobby = SteamMatchmaking.CreateLobby(new CSteamID(99), 16);
            if (hostLoading) SteamMatchmaking.SetLobbyData(lobby, "host_loading", "true");
            SteamMatchmaking.JoinLobby(lobby);
            return lobby;
        }
    }

    public class LobbyTests : GameTest
    {
        [Fact]
        public void ModLoadsAndPatchesTheGame()
        {
            Assert.Contains("[MorePlayersIL2CPP] More Players IL2CPP mod initialized!", LoadLog);
            Assert.Equal(16, Lobby.Players.Length);
        }

        [Fact]
        public void CreateLobbyAllows16MembersWithMetadata()
        {
            Lobby.CreateLobby();

            Assert.Equal(16, SteamMatchmaking.GetLobbyMemberLimit(Lobby.LobbySteamID));
            Assert.Equal("16", SteamMatchmaking.GetLobbyData(Lobby.LobbySteamID, "max_players"));
            Assert.Equal("16", SteamMatchmaking.GetLobbyData(Lobby.LobbySteamID, "num_slots"));
        }

        [Fact]
        public void PlayersHoldsMembersBeyondFour()
        {
            Lobby.CreateLobby();
            FriendsJoin(5);

            // The player is member 0 and friends 100 to 104 are members 1 to 5, so index 5 holds
            // 104 only if Players outgrew the 4 entries Lobby.Awake gives it.
            Assert.Equal(new CSteamID(104), Lobby.Players[5]);
        }

        [Fact]
        public void PlayersKeepsItsEntriesWhenItGrows()
        {
            Lobby.Players = new[] { new CSteamID(1), new CSteamID(2) };
            // Start is internal, so reflection runs it again on a 2-entry Players, checking that
            // the growth copies the old entries.
            HarmonyLib.AccessTools.Method(typeof(Lobby), "Start").Invoke(Lobby, null);

            Assert.Equal(16, Lobby.Players.Length);
            Assert.Equal(new CSteamID(2), Lobby.Players[1]);
        }

        [Fact]
        public void InviteCreatesALobbyAndOpensTheDialog()
        {
            Lobby.TryOpenInviteInterface();

            Assert.True(Lobby.IsInLobby);
            Assert.Contains($"[Steam] invite dialog for lobby {Lobby.LobbySteamID}", Log);
        }

        [Fact]
        public void FullLobbyRefusesInvitesAndJoins()
        {
            Lobby.CreateLobby();
            // The player already fills one of the 16 places, so 15 friends get in and the 16th
            // join is refused.
            FriendsJoin(16);
            Lobby.TryOpenInviteInterface();

            Assert.Equal(16, Lobby.PlayerCount);
            Assert.Contains($"[Steam] lobby {Lobby.LobbySteamID} is full", Log);
            Assert.Contains("Lobby already at max capacity!", Log);
            Assert.DoesNotContain("invite dialog", Log);
            Assert.False(Screen.InviteButton.gameObject.activeSelf);
        }
    }

    public class LobbyScreenTests : GameTest
    {
        [Fact]
        public void ScreenHas16SlotsCopiedFromTheFirst()
        {
            Assert.Equal(16, Screen.PlayerSlots.Length);
            RectTransform last = Screen.PlayerSlots[15];
            Assert.Equal("PlayerSlot_16", last.name);
            Assert.False(last.gameObject.activeSelf);
            Assert.Same(Screen.PlayerSlots[0].parent, last.parent);
        }

        [Fact]
        public void ScreenFollowsTheHostsLobby()
        {
            Lobby.CreateLobby();
            FriendsJoin(5);

            Assert.Equal("Lobby (6/16)", Screen.LobbyTitle.text);
            Assert.True(Screen.PlayerSlots[5].gameObject.activeSelf);
            Assert.False(Screen.PlayerSlots[6].gameObject.activeSelf);
            Assert.True(Screen.InviteButton.gameObject.activeSelf);
            Assert.False(Screen.LeaveButton.gameObject.activeSelf);
        }

        [Fact]
        public void ClientMayLeaveButNotInvite()
        {
            EnterFriendsLobby(false);

            Assert.False(Screen.InviteButton.gameObject.activeSelf);
            Assert.True(Screen.LeaveButton.gameObject.activeSelf);
        }
    }

    public class LoadingTests : GameTest
    {
        private static LoadManager LoadManager => Singleton<LoadManager>.Instance;

        [Fact]
        public void HostMarksLobbyReadyOnceLoaded()
        {
            Lobby.CreateLobby();
            LoadManager.StartGame(new SaveInfo(), false);
            Assert.Equal("true", SteamMatchmaking.GetLobbyData(Lobby.LobbySteamID, "host_loading"));

            // Load was due at 0 + 2 = 2 s; Advance(2) ends at 2 and still runs it, because only
            // waits due after the end stay pending.
            Coroutines.Advance(2);
            Assert.Equal("true", SteamMatchmaking.GetLobbyData(Lobby.LobbySteamID, "ready"));
            Assert.Equal("false", SteamMatchmaking.GetLobbyData(Lobby.LobbySteamID, "host_loading"));
            Assert.Contains($"[Steam] chat in lobby {Lobby.LobbySteamID}: ready", Log);
        }

        [Fact]
        public void SoloLoadMarksNothing()
        {
            LoadManager.StartGame(new SaveInfo(), false);
            Coroutines.Advance(2);

            Assert.Contains("Not in lobby or not host, skipping.", Log);
            Assert.DoesNotContain("[Steam] chat", Log);
        }

        [Fact]
        public void ClientLeavesAfter60SecondsOfWaiting()
        {
            EnterFriendsLobby(true);
            // The test expects the timeout at 60 s of game time: anything due at 60 stays pending
            // after Advance(59), as 60 > 59, and Advance(1) ends at 60 and runs it.
            Coroutines.Advance(59);
            Assert.True(Lobby.IsInLobby);

            Coroutines.Advance(1);
            Assert.False(Lobby.IsInLobby);
            Assert.Contains("[Popup] Connection Timeout: The host did not finish loading. Returning to menu.", Log);
        }

        [Fact]
        public void ClientStopsWaitingWhenHostIsReady()
        {
            CSteamID lobby = EnterFriendsLobby(true);
            Coroutines.Advance(5);
            SteamMatchmaking.SetLobbyData(lobby, "ready", "true");
            Coroutines.Advance(60);

            Assert.True(Lobby.IsInLobby);
            Assert.Contains("Host ready detected within timeout.", Log);
        }

        [Fact]
        public void ClientStopsWaitingOnceItsGameLoaded()
        {
            EnterFriendsLobby(true);
            // As a client, StartGame leaves the lobby data alone because IsHost is false, and Load
            // finishes at 2 s, long before the 60 s timeout.
            LoadManager.StartGame(new SaveInfo(), false);
            Coroutines.Advance(60);

            Assert.True(Lobby.IsInLobby);
            Assert.Contains("Client already loaded", Log);
        }

        [Fact]
        public void ClientOfAReadyHostDoesNotWait()
        {
            EnterFriendsLobby(false);
            Coroutines.Advance(60);

            Assert.True(Lobby.IsInLobby);
            Assert.DoesNotContain("Starting fallback wait timer", Log);
        }
    }
}
