/*
 * Replaces Lobby.TryOpenInviteInterface with a 16-member check; the prefix always returns false.
 * Outside a lobby it sets pendingInvite and calls CreateLobby, which Patch_Lobby_CreateLobby turns
 * into a friends-only, 16-member Steam lobby. Patch_Lobby_OnLobbyCreated then opens the invite
 * dialog.
 */
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Lobby), "TryOpenInviteInterface")]
    internal static class Patch_Lobby_TryOpenInviteInterface
    {
        /// <summary>
        /// Set here and read and cleared by Patch_Lobby_OnLobbyCreated; it stays true until that
        /// postfix runs.
        /// </summary>
        internal static bool pendingInvite;

        // Patch the internal method to remove the 4-player cap
        private static bool Prefix(Lobby __instance)
        {
            // Create a lobby first if there is none
            if (!__instance.IsInLobby)
            {
                Core.Instance.LoggerInstance.Msg("Not currently in a lobby, creating one...");
                pendingInvite = true;
                __instance.CreateLobby();
                return false;
            }

            // Instead of __instance.GetLobbyOpenSlotCount(), use Steam's reported member count
            int memberCount = SteamMatchmaking.GetNumLobbyMembers(__instance.LobbySteamID);
            Core.Instance.LoggerInstance.Msg($"[Debug] Attempting to invite. Steam reports {memberCount} current members.");
            Core.Instance.LoggerInstance.Msg($"[Debug] Players array length: {__instance.Players.Length}");

            // The count comes from Steam, not from Players: with 15 members the overlay opens, and
            // with 16 only a log line is written.
            if (memberCount < 16)
            {
                SteamFriends.ActivateGameOverlayInviteDialog(__instance.LobbySteamID);
            }
            else
            {
                Core.Instance.LoggerInstance.Msg("Lobby already at max capacity!");
            }

            return false;
        }
    }
}
