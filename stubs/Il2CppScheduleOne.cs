// Stand-in for the game Schedule I (its IL2CPP assembly): the lobby, the lobby screen, loading and the main menu,
// with the unmodded game's 4-player rule.
using System.Collections;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.UI.MainMenu;
using Il2CppScheduleOne.UI.Multiplayer;
using Il2CppSteamworks;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppScheduleOne
{
    public static class Scene
    {
        // Builds a fresh main menu, leaving no lobby, callback or coroutine of an earlier one, and returns its lobby screen.
        public static LobbyInterface LoadMainMenu()
        {
            SteamMatchmaking.Reset();
            Coroutines.Reset();
            new LoadManager();
            new MainMenuPopup();
            // Awake and Start are called by hand here, each Awake right after its object is made
            // and Lobby.Start last, whereas Unity calls them itself; the screen's Awake needs the
            // Lobby singleton to exist already.
            new Lobby().Awake();
            Transform slots = new();
            LobbyInterface screen = new()
            {
                LobbyTitle = new TextMeshProUGUI(),
                InviteButton = new Button(),
                LeaveButton = new Button(),
                PlayerSlots = new[] { 1, 2, 3, 4 }.Select(n => new RectTransform { name = $"PlayerSlot_{n}", parent = slots }).ToArray(),
            };
            screen.Awake();
            Singleton<Lobby>.Instance.Start();
            return screen;
        }
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        protected Singleton() => Instance = (T)this;

        public static T Instance { get; private set; }
    }
}

namespace Il2CppScheduleOne.Networking
{
    public class Lobby : Singleton<Lobby>
    {
        public Il2CppStructArray<CSteamID> Players;
        public Il2CppSystem.Action onLobbyChange;

        public CSteamID LobbySteamID { get; private set; }

        public bool IsInLobby => LobbySteamID != default;

        // A player in no lobby hosts the solo game.
        public bool IsHost => !IsInLobby || SteamMatchmaking.GetLobbyOwner(LobbySteamID) == SteamUser.GetSteamID();

        public int PlayerCount => SteamMatchmaking.GetNumLobbyMembers(LobbySteamID);

        internal void Awake() => Players = new Il2CppStructArray<CSteamID>(4);

        internal void Start()
        {
            Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            Callback<LobbyChatUpdate_t>.Create(result => UpdateLobbyMembers());
        }

        public void CreateLobby() => SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 4);

        public void TryOpenInviteInterface()
        {
            if (!IsInLobby) CreateLobby();
            if (PlayerCount < 4) SteamFriends.ActivateGameOverlayInviteDialog(LobbySteamID);
        }

        public void LeaveLobby()
        {
            SteamMatchmaking.LeaveLobby(LobbySteamID);
            LobbySteamID = default;
            UpdateLobbyMembers();
        }

        private void OnLobbyCreated(LobbyCreated_t result) { }

        private void OnLobbyEntered(LobbyEnter_t result)
        {
            LobbySteamID = new CSteamID(result.m_ulSteamIDLobby);
            UpdateLobbyMembers();
        }

        private void UpdateLobbyMembers()
        {
            for (int i = 0; i < Players.Length; i++)
                Players[i] = i < PlayerCount ? SteamMatchmaking.GetLobbyMemberByIndex(LobbySteamID, i) : default;
            onLobbyChange?.Invoke();
        }
    }
}

namespace Il2CppScheduleOne.UI.Multiplayer
{
    public class LobbyInterface : MonoBehaviour
    {
        public Lobby Lobby;
        public TextMeshProUGUI LobbyTitle;
        public Button InviteButton;
        public Button LeaveButton;
        public Il2CppReferenceArray<RectTransform> PlayerSlots;

        internal void Awake()
        {
            Lobby = Singleton<Lobby>.Instance;
            Lobby.onLobbyChange += new System.Action(LobbyChanged);
            LobbyChanged();
        }

        private void LobbyChanged()
        {
            for (int i = 0; i < PlayerSlots.Length; i++)
                PlayerSlots[i].gameObject.SetActive(i < Lobby.PlayerCount);
            LobbyTitle.text = $"Lobby ({Lobby.PlayerCount}/4)";
            UpdateButtons();
        }

        public void UpdateButtons()
        {
            InviteButton.gameObject.SetActive(Lobby.IsHost && Lobby.PlayerCount < 4);
            LeaveButton.gameObject.SetActive(!Lobby.IsHost);
        }
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class SaveInfo { }

    public class LoadManager : Singleton<LoadManager>
    {
        public bool IsGameLoaded { get; private set; }

        public void StartGame(SaveInfo info, bool allowLoadStacking)
        {
            Lobby lobby = Singleton<Lobby>.Instance;
            if (lobby.IsInLobby && lobby.IsHost) SteamMatchmaking.SetLobbyData(lobby.LobbySteamID, "host_loading", "true");
            Coroutines.Start(Load());
        }

        private IEnumerator Load()
        {
            // Loading is a fixed wait of 2 seconds of game time that reads nothing from the
            // SaveInfo, unlike the game, which loads the save.
            yield return new WaitForSeconds(2f);
            IsGameLoaded = true;
        }
    }
}

namespace Il2CppScheduleOne.UI.MainMenu
{
    public class MainMenuPopup : Singleton<MainMenuPopup>
    {
        /// <summary>
        /// Prints the title and text instead of showing a window, and ignores isBad.
        /// </summary>
        public void Open(string title, string text, bool isBad) => System.Console.WriteLine($"[Popup] {title}: {text}");
    }
}
