/*
 * After LoadManager.StartGame, polls every half second until the game reports loaded, then
 * publishes readiness to clients, but only if this instance is the lobby host. It sets lobby data
 * ready to "true" and host_loading to "false", the keys Patch_ClientLoadingTimeout watches. It
 * also sends a lobby chat message holding the ASCII bytes of "ready".
 */
using HarmonyLib;
using System.Collections;
using UnityEngine;
using System.Text;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Il2CppScheduleOne.Persistence.LoadManager), "StartGame")]
    internal static class Patch_HostReadyAfterLoad
    {
        /// <summary>
        /// Each StartGame call starts its own coroutine; the info and allowLoadStacking arguments
        /// are not used.
        /// </summary>
        private static void Postfix(Il2CppScheduleOne.Persistence.SaveInfo info, bool allowLoadStacking)
        {
            Core.Instance.LoggerInstance.Msg("Postfix: LoadManager.StartGame");
            MelonLoader.MelonCoroutines.Start(WaitAndMarkReady());
        }

        private static IEnumerator WaitAndMarkReady()
        {
            Core.Instance.LoggerInstance.Msg("Starting WaitAndMarkReady...");

            // There is no time limit: polling goes on as long as IsGameLoaded stays false.
            while (!Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.Instance.IsGameLoaded)
            {
                yield return new WaitForSeconds(0.5f);
            }

            Core.Instance.LoggerInstance.Msg("Game marked as loaded, checking lobby...");

            // These checks run after loading, so they see the lobby state at that moment, not at
            // StartGame.
            if (!Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.IsInLobby ||
                !Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.IsHost)
            {
                Core.Instance.LoggerInstance.Msg("Not in lobby or not host, skipping.");
                yield break;
            }

            Il2CppSteamworks.SteamMatchmaking.SetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "ready", "true");
            Core.Instance.LoggerInstance.Msg("Set host to ready.");

            Il2CppSteamworks.SteamMatchmaking.SetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "host_loading", "false");
            Core.Instance.LoggerInstance.Msg("Set host loading state to false.");

            // Five bytes, one per character, with no terminating zero; msg.Length passes exactly
            // that count.
            byte[] msg = Encoding.ASCII.GetBytes("ready");
            Il2CppSteamworks.SteamMatchmaking.SendLobbyChatMsg(
                Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID,
                msg,
                msg.Length
            );


            Core.Instance.LoggerInstance.Msg("Host marked lobby as 'ready' and notified clients.");

            // Reads the keys back so the log shows what Steam now holds.
            Core.Instance.LoggerInstance.Msg($"Lobby Status - host_loading: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "host_loading")}, ready: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "ready")}, version: {Il2CppSteamworks.SteamMatchmaking.GetLobbyData(Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance.LobbySteamID, "version")}");
        }
    }
}
