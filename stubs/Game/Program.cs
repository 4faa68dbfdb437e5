// The stand-in game's start: MelonLoader's part (loading Mods/*.dll) and the game's (the main menu), then the
// player's actions, one a line, each followed by a line of what the player sees.
using System;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppSteamworks;
using MelonLoader;
using UnityEngine;

foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Mods"), "*.dll"))
    MelonMod.Load(file);

var screen = Scene.LoadMainMenu();
Lobby lobby = Singleton<Lobby>.Instance;
LoadManager loadManager = Singleton<LoadManager>.Instance;
ulong lastFriend = 1;

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] action = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (action.FirstOrDefault())
    {
        case "invite":
            lobby.TryOpenInviteInterface();
            break;
        case "join":
            SteamMatchmaking.JoinLobby(lobby.LobbySteamID, new CSteamID(++lastFriend));
            break;
        case "load":
            loadManager.StartGame(new SaveInfo(), false);
            break;
        case "enter":
            if (lobby.IsInLobby) lobby.LeaveLobby();
            CSteamID friendsLobby = SteamMatchmaking.CreateLobby(new CSteamID(++lastFriend), 16);
            SteamMatchmaking.SetLobbyData(friendsLobby, "host_loading", "true");
            SteamMatchmaking.JoinLobby(friendsLobby);
            break;
        case "ready":
            SteamMatchmaking.SetLobbyData(lobby.LobbySteamID, "ready", "true");
            break;
        case "wait" when action.Length == 2 && float.TryParse(action[1], out float seconds):
            // Game time advances only on a wait action, so loading and any timers stand still
            // between actions, unlike the game, whose clock runs by itself.
            Coroutines.Advance(seconds);
            break;
        default:
            Console.WriteLine($"[Game] unknown action: {line}");
            break;
    }
    Console.WriteLine($"[Game] lobby {(lobby.IsInLobby ? lobby.LobbySteamID : "none")}"
        + $" | members {SteamMatchmaking.GetNumLobbyMembers(lobby.LobbySteamID)}/{SteamMatchmaking.GetLobbyMemberLimit(lobby.LobbySteamID)}"
        + $" | title {screen.LobbyTitle.text}"
        + $" | slots {Enumerable.Range(0, screen.PlayerSlots.Length).Count(i => screen.PlayerSlots[i].gameObject.activeSelf)}/{screen.PlayerSlots.Length}"
        + $" | invite {Shown(screen.InviteButton)} | leave {Shown(screen.LeaveButton)} | loaded {loadManager.IsGameLoaded.ToString().ToLower()}");
}

static string Shown(Component button) => button.gameObject.activeSelf ? "shown" : "hidden";
