/*
 * Widens the multiplayer lobby screen to 16 players when its LobbyInterface wakes. The slot array
 * is padded with hidden copies of the first slot, and the header shows the player count over 16. A
 * handler on the lobby's onLobbyChange event rewrites the header on every change.
 */
using HarmonyLib;
using Il2CppScheduleOne.UI.Multiplayer;
using Il2CppTMPro;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Il2CppSteamworks;
using System;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(LobbyInterface), "Awake")]
    internal static class Patch_LobbyInterface_Awake
    {
        private const int NewPlayerLimit = 16;

        private static void Postfix(LobbyInterface __instance)
        {
            Core.Instance.LoggerInstance.Msg("Patched LobbyInterface.Awake");

            // Expand Player Slots UI
            ExpandPlayerSlots(__instance);

            // Update Header Text
            UpdateLobbyText(__instance);

            // Setup UI Refresh Hook
            __instance.Lobby.onLobbyChange += new System.Action(() => {
                // The lambda keeps this interface instance, and each Awake adds one more handler.
                UpdateLobbyText(__instance);
            });
        }

        /// <summary>
        /// With 3 players the header becomes "Lobby (3/16)".
        /// </summary>
        private static void UpdateLobbyText(LobbyInterface instance)
        {
            Core.Instance.LoggerInstance.Msg("Updating lobby header text to reflect 16 player limit");

            // Use the managed string first
            string newText = $"Lobby ({instance.Lobby.PlayerCount}/{NewPlayerLimit})";

            // Pass it through an Il2Cpp string before assigning
            instance.LobbyTitle.text = StringHelper.ToIl2CppString(newText);
        }


        private static void ExpandPlayerSlots(LobbyInterface instance)
        {
            var oldArray = instance.PlayerSlots;
            int oldCount = oldArray.Length;

            if (oldCount >= NewPlayerLimit) return;

            Core.Instance.LoggerInstance.Msg($"Expanding player slots from {oldCount} to {NewPlayerLimit}");

            // Needs at least one existing slot; clones are placed under the same parent as the
            // first one.
            Transform parent = oldArray[0].parent;

            var newArray = new Il2CppReferenceArray<RectTransform>(NewPlayerLimit);
            for (int i = 0; i < oldCount; i++)
            {
                newArray[i] = oldArray[i];
            }

            // With 4 slots this clones 12 copies named PlayerSlot_5 to PlayerSlot_16, each
            // inactive, while indices 0 to 3 stay unchanged.
            for (int i = oldCount; i < NewPlayerLimit; i++)
            {
                RectTransform newSlot = UnityEngine.Object.Instantiate(oldArray[0], parent);
                newSlot.name = $"PlayerSlot_{i + 1}";
                newSlot.gameObject.SetActive(false);
                newArray[i] = newSlot;
            }

            instance.PlayerSlots = newArray;
        }
    }
}
