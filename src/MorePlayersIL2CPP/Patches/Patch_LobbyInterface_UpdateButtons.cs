/*
 * Replaces LobbyInterface.UpdateButtons: the prefix returns false so the game's version never
 * runs, and it sets button visibility against a 16-player limit.
 */
using HarmonyLib;
using Il2CppScheduleOne.UI.Multiplayer;

namespace MorePlayersIL2CPP.Patches
{
    [HarmonyPatch(typeof(LobbyInterface), "UpdateButtons")]
    internal static class Patch_LobbyInterface_UpdateButtons
    {
        private const int NewPlayerLimit = 16;

        private static bool Prefix(LobbyInterface __instance)
        {
            Core.Instance.LoggerInstance.Msg("Patching UpdateButtons with 16 player support");

            // At 15 players the host sees Invite; at 16 it is hidden; clients never see it.
            __instance.InviteButton.gameObject
                .SetActive(__instance.Lobby.IsHost && __instance.Lobby.PlayerCount < NewPlayerLimit);

            __instance.LeaveButton.gameObject
                .SetActive(!__instance.Lobby.IsHost);

            return false;
        }
    }
}
