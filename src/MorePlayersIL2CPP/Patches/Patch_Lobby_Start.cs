/*
 * Repeats the Awake padding at Lobby.Start: a Players array shorter than 16 is replaced with a
 * 16-entry copy, with entries kept at the same indices and the rest left default.
 */
using HarmonyLib;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Lobby), "Start")]
    internal static class Patch_Lobby_Start
    {
        private static void Postfix(Lobby __instance)
        {
            Core.Instance.LoggerInstance.Msg("Patched Lobby.Start to ensure array is still 16");

            // If Players was reassigned with fewer entries between Awake and Start, this restores
            // the length of 16.
            if (__instance.Players.Length < 16)
            {
                CSteamID[] newArray = new CSteamID[16];
                for (int i = 0; i < __instance.Players.Length; i++)
                {
                    newArray[i] = __instance.Players[i];
                }
                __instance.Players = newArray;
            }
        }
    }
}
