/*
 * On a client that has just joined a Steam lobby, watches the lobby data keys host_loading and
 * ready. Patch_HostReadyAfterLoad sets these on the host side once its game has loaded. If the
 * host is still loading and not yet ready, Postfix starts a MelonLoader coroutine that polls once
 * per second for up to 60 seconds. The wait ends early when ready becomes "true" or the local
 * LoadManager reports the game loaded; otherwise the client leaves the lobby and, if a main menu
 * popup exists, shows a timeout message.
 */
using HarmonyLib;
using System.Collections;
using UnityEngine;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Il2CppScheduleOne.Networking.Lobby), "OnLobbyEntered")]
    internal static class Patch_ClientLoadingTimeout
    {
        private static void Postfix(
            Il2CppScheduleOne.Networking.Lobby __instance,
            Il2CppSteamworks.LobbyEnter_t result)
        {
            // Only clients (not the host) should wait for host readiness
            if (__instance.IsHost || !__instance.IsInLobby) return;

            var lobbySteamID = __instance.LobbySteamID;
            string hostLoading = Il2CppSteamworks.SteamMatchmaking.GetLobbyData(lobbySteamID, "host_loading");
            string ready = Il2CppSteamworks.SteamMatchmaking.GetLobbyData(lobbySteamID, "ready");

            Core.Instance.LoggerInstance.Msg($"[Client Timeout] host_loading={hostLoading}, ready={ready}");

            // Both values are compared as exact strings, so a missing or differently cased value
            // counts as not "true"; the timer starts only for host_loading "true" with ready
            // anything but "true".
            if (hostLoading == "true" && ready != "true")
            {
                Core.Instance.LoggerInstance.Msg("[Client Timeout] Starting fallback wait timer...");

                // Start coroutine manually
                MelonLoader.MelonCoroutines.Start(WaitForHostOrTimeout(__instance));
            }
        }

        /// <summary>
        /// Each pass waits one second before checking, so checks happen at elapsed 1, 2, ... 60,
        /// sixty at most, before the loop exits into the timeout path.
        /// </summary>
        private static IEnumerator WaitForHostOrTimeout(Il2CppScheduleOne.Networking.Lobby lobby)
        {
            float timeout = 60f; // seconds
            float elapsed = 0f;

            while (elapsed < timeout)
            {
                // Logs the three keys as read through the Lobby singleton, not through the lobby
                // argument.
                Core.Instance.LoggerInstance.Msg($"Checking host loading status: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "host_loading")}, ready: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "ready")}, version: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "version")}");
                yield return new WaitForSeconds(1f);
                elapsed += 1f;

                // Check if host finished while waiting
                string ready = Il2CppSteamworks.SteamMatchmaking.GetLobbyData(lobby.LobbySteamID, "ready");
                // Only the ready key ends the wait here; host_loading is not read again inside the
                // loop.
                if (ready == "true")
                {
                    Core.Instance.LoggerInstance.Msg("[Client Timeout] Host ready detected within timeout.");
                    yield break;
                }

                // If the client has manually loaded or entered the game, stop the timeout
                if (Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.Instance.IsGameLoaded)
                {
                    // The wait also ends once this client's own game is loaded, so a session that
                    // got in is not made to leave at 60 seconds.
                    Core.Instance.LoggerInstance.Msg("[Client Timeout] Client already loaded — skipping.");
                    yield break;
                }
            }

            Core.Instance.LoggerInstance.Msg($"Lobby Status - host_loading: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "host_loading")}, ready: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "ready")}, version: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "version")}");
            Core.Instance.LoggerInstance.Msg("[Client Timeout] Timeout hit. Leaving lobby to prevent infinite load.");
            // Reached only after all sixty checks saw neither condition; leaving happens before
            // the popup check, so it runs even when no popup exists.
            lobby.LeaveLobby();

            // Show an in-game popup notification if the menu popup is available
            var popup = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.MainMenu.MainMenuPopup>.Instance;
            if (popup != null)
            {
                popup.Open("Connection Timeout", "The host did not finish loading. Returning to menu.", true);
                Core.Instance.LoggerInstance.Msg("Connection Timeout", "The host did not finish loading. Returning to menu.");
            }
        }
    }
}
