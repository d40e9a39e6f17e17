// The engine's part of loading the game scene: builds it in code the way the Unity scene holds it
// (missing art is a blank placeholder; the Inspector's values are set on the private fields),
// starts the host, spawns the players, and plays it step by step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using PurrNet;
using PurrNet.Lobby;
using TMPro;
using UnityEngine;

public static class GameScene
{
    public const float FrameTime = 1f / 60f;
    public const int FramesPerStep = 30;

    private static readonly List<TMP_Text> _uiTexts = new List<TMP_Text>();
    private static readonly HashSet<GameObject> _spun = new HashSet<GameObject>();

    public static GameSession Session { get; private set; }
    public static GameObject LocalPlayer { get; private set; }
    public static GameObject RemotePlayer { get; private set; }

    /// <summary>Builds the scene, starts the host, then spawns the idle remote player (owner 2)
    /// and the local player (owner 1). A null nickname means the menu stored none.</summary>
    public static void Load(string nickname, bool withRemotePlayer = true)
    {
        Engine.LoadScene("Game");
        PlayerPrefs.DeleteAll();
        if (nickname != null) PlayerPrefs.SetString("PlayerName", nickname);
        _uiTexts.Clear();

        var camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Add<Camera>(camera, ("orthographicSize", 5f), ("aspect", 16f / 9f));
        Add<CameraShake>(camera);

        NetworkManager network = Add<NetworkManager>(new GameObject("NetworkManager"));
        Session = new GameSession(Engine.activeScene);

        Add<GridManager>(new GameObject("GridManager"), ("_cellPrefab", Prefab("Cell", 0f, "cell")));

        GameObject enemy = Prefab("EnemyBall", 0.3f, "ball");
        Add<EnemyBall>(enemy);
        GameObject obstacle = Prefab("Obstacle", 0.5f, "rock");
        Add<Obstacle>(obstacle, ("_damagedSprite", Sprite("rock cracked")));
        GameObject heavyObstacle = Prefab("HeavyObstacle", 0.5f, "boulder");
        Add<Obstacle>(heavyObstacle, ("_maxHealth", 5), ("_damagedSprite", Sprite("boulder cracked")));
        GameObject heal = Prefab("HealBonus", 0.4f);
        Add<HealBonus>(heal);
        Add<IdleFloat>(Child(heal, "Visual", "heart"));
        GameObject shield = Prefab("ShieldBonus", 0.4f);
        Add<ShieldBonus>(shield);
        Add<IdleFloat>(Child(shield, "Visual", "shield"));
        Add<GameManager>(new GameObject("GameManager"), ("_enemyPrefab", enemy), ("_obstaclePrefab", obstacle),
            ("_heavyObstaclePrefab", heavyObstacle), ("_healBonusPrefab", heal), ("_shieldBonusPrefab", shield));

        Add<UIManager>(new GameObject("UIManager"), ("_scoreTimerText", Text("Score")), ("_hpText", Text("HP")),
            ("_shieldTimerText", Text("Shield")), ("WinnerText", Text("Winner", active: false)),
            ("PunchText", Text("Punch", "PUNCH READY")));
        Add<AudioManager>(new GameObject("AudioManager"), ("_bgmSound", Clip("music")), ("_hitSound", Clip("hit")),
            ("_healSound", Clip("heal")), ("_shieldSound", Clip("shield")), ("_obstacleHitSound", Clip("obstacle hit")),
            ("_obstacleDestroySound", Clip("obstacle destroyed")), ("_deathSound", Clip("death")), ("_moveSound", Clip("move")));
        Add<VFXManager>(new GameObject("VFXManager"), ("_hitEffectPrefab", Prefab("HitEffect")),
            ("_obstacleDestroyPrefab", Prefab("ObstacleDestroyEffect")), ("_healEffectPrefab", Prefab("HealEffect")),
            ("_shieldEffectPrefab", Prefab("ShieldEffect")), ("_playerHitEffectPrefab", Prefab("PlayerHitEffect")));

        GameObject playerPrefab = Prefab("Player", 0.4f);
        Transform visual = Child(playerPrefab, "Visual", "player down").transform;
        Transform body = Child(visual.gameObject, "Body", "player body").transform;
        GameObject stunnedText = Child(playerPrefab, "StunnedText");
        Add<Health>(playerPrefab, ("_visualBody", body), ("_shieldSprite", Sprite("player shielded")));
        Add<PlayerController>(playerPrefab, ("_visualBody", visual), ("_stunnedWorldText", Add<TextMeshPro>(stunnedText)),
            ("_spriteIdleDown", Sprite("player down")), ("_spriteIdleUp", Sprite("player up")),
            ("_spriteIdleLeft", Sprite("player left")), ("_spriteIdleRight", Sprite("player right")));
        Add<PlayerName>(playerPrefab);

        network.StartHost();
        Engine.Frame(0f);
        RemotePlayer = withRemotePlayer ? network.Spawn(playerPrefab, new PlayerID(2)) : null;
        LocalPlayer = network.Spawn(playerPrefab, new PlayerID(1));
    }

    /// <summary>One step: the keys (KeyCode names) held in its first frame, then 0.5 s of game time.</summary>
    public static void Step(string keys)
    {
        var held = new List<KeyCode>();
        foreach (string name in keys.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.TryParse(name, true, out KeyCode key)) held.Add(key);
            else Console.WriteLine($"unknown key: {name}");
        }

        _spun.Clear();
        for (int i = 0; i < FramesPerStep && !Session.menuRequested; i++)
        {
            Engine.Frame(FrameTime, i == 0 ? held.ToArray() : Array.Empty<KeyCode>());
            foreach (GameObject player in Players().Where(p => Math.Abs(VisualAngle(p)) > 90f)) _spun.Add(player);
        }
    }

    /// <summary>The screen: time, active UI texts, the grid, the players and the effects alive.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder($"t={Time.time:0.00}s  ");
        screen.AppendLine(string.Join(" | ", _uiTexts.Where(t => t != null && t.gameObject.activeInHierarchy).Select(t => $"{t.name}: {t.text}")));
        if (GridManager.Instance == null) return screen.AppendLine("(no game scene)").ToString();

        var grid = new char[GridManager.GRID_WIDTH, GridManager.GRID_HEIGHT];
        foreach (int x in Enumerable.Range(0, GridManager.GRID_WIDTH))
            foreach (int y in Enumerable.Range(0, GridManager.GRID_HEIGHT)) grid[x, y] = '.';
        void Mark<T>(char mark) where T : Component
        {
            foreach (T item in UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None))
                if (GridManager.Instance.TryGetGridCoordFromWorldPosition(item.transform.position, out int x, out int y))
                    grid[x, y] = item.GetComponent<SpriteRenderer>()?.sprite.name switch
                    {
                        "boulder" => 'H',
                        string sprite when sprite.EndsWith("cracked") => 'x',
                        _ => mark
                    };
        }
        Mark<EnemyBall>('o');
        Mark<Obstacle>('#');
        Mark<HealBonus>('+');
        Mark<ShieldBonus>('S');
        foreach (GameObject player in Players())
        {
            Vector2Int cell = player.GetComponent<PlayerController>().GridPosition;
            grid[cell.x, cell.y] = (object)player == LocalPlayer ? '1' : '2';
        }
        // The game calls a move to +x "Left", so x grows to the left on the screen.
        for (int y = GridManager.GRID_HEIGHT - 1; y >= 0; y--)
            screen.AppendLine("  " + string.Join(" ", Enumerable.Range(0, GridManager.GRID_WIDTH).Reverse().Select(x => grid[x, y])));

        foreach (GameObject player in new[] { LocalPlayer, RemotePlayer }.Where(p => (object)p != null))
        {
            string label = (object)player == LocalPlayer ? "P1" : "P2";
            if (player == null)
            {
                screen.AppendLine($"{label} is gone");
                continue;
            }
            var health = player.GetComponent<Health>();
            screen.Append($"{label} {player.GetComponent<PlayerName>().DisplayName} at {player.GetComponent<PlayerController>().GridPosition}");
            Transform visual = player.transform.Find("Visual");
            screen.Append($" HP {health.CurrentHealth}, looks \"{visual.GetComponent<SpriteRenderer>().sprite.name}\"");
            screen.Append($" with \"{visual.Find("Body").GetComponent<SpriteRenderer>().sprite.name}\"");
            if (player.transform.Find("StunnedText").gameObject.activeSelf) screen.Append(", STUNNED");
            if (_spun.Contains(player)) screen.Append(", spun");
            screen.AppendLine();
        }

        var effects = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Select(t => t.name).Where(n => n.EndsWith("Effect(Clone)")).ToList();
        if (effects.Count > 0) screen.AppendLine("effects: " + string.Join(", ", effects));
        return screen.ToString();
    }

    public static IEnumerable<GameObject> Players() =>
        UnityEngine.Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None).Select(p => p.gameObject);

    /// <summary>The turn of a player's visual body about z, in degrees from -180 to 180.</summary>
    public static float VisualAngle(GameObject player)
    {
        Quaternion rotation = player.transform.Find("Visual").localRotation;
        float angle = 2f * MathF.Atan2(rotation.z, rotation.w) * 180f / MathF.PI;
        return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
    }

    private static T Add<T>(GameObject gameObject, params (string field, object value)[] fields) where T : Component, new()
    {
        bool active = gameObject.activeSelf;
        gameObject.SetActive(false);
        T component = gameObject.AddComponent<T>();
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        gameObject.SetActive(active);
        return component;
    }

    private static GameObject Prefab(string name, float colliderRadius = 0f, string sprite = null)
    {
        GameObject prefab = Engine.Prefab(name);
        if (colliderRadius > 0f) Add<Collider>(prefab, ("radius", colliderRadius));
        if (sprite != null) Add<SpriteRenderer>(prefab, ("sprite", Sprite(sprite)));
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name, string sprite = null)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        if (sprite != null) Add<SpriteRenderer>(child, ("sprite", Sprite(sprite)));
        return child;
    }

    private static TMP_Text Text(string name, string text = "", bool active = true)
    {
        var gameObject = new GameObject(name);
        TMP_Text uiText = Add<TMP_Text>(gameObject, ("text", text));
        gameObject.SetActive(active);
        _uiTexts.Add(uiText);
        return uiText;
    }

    private static Sprite Sprite(string name) => new Sprite { name = name };

    private static AudioClip Clip(string name) => new AudioClip { name = name };
}
