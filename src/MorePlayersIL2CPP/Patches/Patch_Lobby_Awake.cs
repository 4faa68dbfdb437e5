/*
 * When a Lobby wakes, a Players array shorter than 16 is replaced with a 16-entry one, with
 * existing entries copied to the same indices.
 */
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;
using UnityEngine;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(Lobby), "Awake")]
    internal static class Patch_Lobby_Awake
    {
        private static void Postfix(Lobby __instance)
        {
            Core.Instance.LoggerInstance.Msg("Patched Lobby.Awake - Expanding player array");

            // Force expand the array to 16 slots
            if (__instance.Players.Length < 16)
            {
                // From 4 entries, indices 0 to 3 are copied and 4 to 15 keep the default CSteamID
                // value; arrays of 16 or more are left as they are.
                CSteamID[] newArray = new CSteamID[16];
                for (int i = 0; i < __instance.Players.Length; i++)
                {
                    newArray[i] = __instance.Players[i]; // Preserve current players
                }

                __instance.Players = newArray;
                Core.Instance.LoggerInstance.Msg("Player Array Expanded to 16");
            }
        }
    }
}
