/*
 * Registers the mod with MelonLoader and, on initialization, stores the running instance so the
 * patch classes can reach its logger.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.UI.Multiplayer;
using Il2CppSteamworks;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.DevUtilities;

[assembly: MelonInfo(typeof(MorePlayersIL2CPP.Core), "MorePlayersIL2CPP", "1.0.0", null)]

namespace MorePlayersIL2CPP
{
    public class Core : MelonMod
    {
        public static Core Instance { get; private set; }

        public override void OnInitializeMelon()
        {
            // Patches log through Core.Instance.LoggerInstance, so they rely on this assignment
            // having run.
            Instance = this;
            LoggerInstance.Msg("More Players IL2CPP mod initialized!");
        }
    }
}
