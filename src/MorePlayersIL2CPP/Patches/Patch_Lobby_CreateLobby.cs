using HarmonyLib;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Lobby), "CreateLobby")]
    internal static class Patch_Lobby_CreateLobby
    {
        /// <summary>
        /// Skips the original, creating a friends-only lobby of 16 members. Completion arrives
        /// asynchronously in OnLobbyCreated, which writes metadata and any pending invite.
        /// </summary>
        private static bool Prefix(Lobby __instance)
        {
            Core.Instance.LoggerInstance.Msg("Patched Lobby.CreateLobby - Setting 16 players");

            // Call the official CreateLobby and pass 16 slots
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 16);

            // Prevent original method from running so the original 4-player cap isn't applied
            return false;
        }
    }
}
