/*
 * After a Steam lobby is created, tags it with max_players and num_slots of "16". If an invite was
 * requested before any lobby existed, it also opens Steam's invite overlay for the new lobby.
 */
using HarmonyLib;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Lobby), "OnLobbyCreated")]
    internal static class Patch_Lobby_OnLobbyCreated
    {
        private static void Postfix(Lobby __instance, LobbyCreated_t result)
        {
            Core.Instance.LoggerInstance.Msg("Patched OnLobbyCreated - Setting lobby metadata for 16 players");

            CSteamID lobbyId = new CSteamID(result.m_ulSteamIDLobby);
            // This metadata helps modded clients (and the game's discovery logic) see the true limit
            SteamMatchmaking.SetLobbyData(lobbyId, "max_players", "16");
            SteamMatchmaking.SetLobbyData(lobbyId, "num_slots", "16");

            if (Patch_Lobby_TryOpenInviteInterface.pendingInvite)
            {
                // The flag is cleared before the dialog opens, so a later lobby creation does not
                // open it again.
                Patch_Lobby_TryOpenInviteInterface.pendingInvite = false;
                SteamFriends.ActivateGameOverlayInviteDialog(lobbyId);
            }
        }
    }
}
