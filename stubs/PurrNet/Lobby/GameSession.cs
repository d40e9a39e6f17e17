// Stand-in for PurrNet's lobby session: the game scene's session, which can leave to the menu.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PurrNet.Lobby
{
    public class GameSession
    {
        public static GameSession instance { get; private set; }
        public Scene scene { get; }
        public bool menuRequested { get; private set; }

        public GameSession(Scene scene)
        {
            this.scene = scene;
            instance = this;
        }

        public static bool TryGet(Scene scene, out GameSession session)
        {
            session = instance != null && instance.scene == scene ? instance : null;
            return session != null;
        }

        /// <summary>Unloads the game scene, stops the host and asks for the menu.</summary>
        public void LeaveToMenu()
        {
            Engine.UnloadScene(scene);
            NetworkManager.StopHost();
            menuRequested = true;
            Debug.Log("[GameSession] left to the menu");
        }
    }
}
