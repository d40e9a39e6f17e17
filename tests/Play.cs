/*
 * Builds the game scene for tests with a fixed random seed, caches GameManager's prefab
 * references, and advances time one engine frame at a time. Load must run first, because Spawn and
 * Ball read the prefab cache that Load fills. Without nulls GameManager's prefab fields but leaves
 * that cache alone, so tests can still spawn things by hand after the game itself stops spawning
 * them. Call, Get and Set reach non-public instance members by name. Output captures console
 * writes during an action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PurrNet;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the scene that the start builds: frames, keys, and the game's private parts.</summary>
public static class Play
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly string[] Prefabs = { "_enemyPrefab", "_obstaclePrefab", "_heavyObstaclePrefab", "_healBonusPrefab", "_shieldBonusPrefab" };
    /// <summary>
    /// Prefab copies taken by Load, keyed by GameManager field name; they survive Without clearing
    /// the fields themselves.
    /// </summary>
    private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

    public static Health P1 => GameScene.LocalPlayer.GetComponent<Health>();
    public static Health P2 => GameScene.RemotePlayer.GetComponent<Health>();
    public static PlayerController Controller(Health player) => player.GetComponent<PlayerController>();

    public static void Load(string nickname = "Neo", bool remotePlayer = true)
    {
        // A fixed seed makes the game's random spawn choices repeat from run to run, which the
        // spawn counts in the tests depend on.
        UnityEngine.Random.InitState(7);
        GameScene.Load(nickname, remotePlayer);
        // Get throws if a name in Prefabs is no longer a field on GameManager.
        foreach (string field in Prefabs) _prefabs[field] = Get<GameObject>(GameManager.Instance, field);
    }

    /// <summary>Takes the given prefabs (all five when none is named) from GameManager, so that it spawns nothing of them.</summary>
    public static void Without(params string[] prefabFields)
    {
        // An empty argument list means every name in Prefabs.
        foreach (string field in prefabFields.Length == 0 ? Prefabs : prefabFields) Set(GameManager.Instance, field, null);
    }

    public static void Run(float seconds, params KeyCode[] keys)
    {
        Engine.Frame(GameScene.FrameTime, keys);
        // The first frame already counts, so the loop starts at the second; the small epsilon
        // absorbs float drift, so seconds = 3 * FrameTime gives exactly three frames. Any seconds
        // below 2 * FrameTime gives only the first frame.
        for (float t = 2 * GameScene.FrameTime; t < seconds + 1e-4f; t += GameScene.FrameTime) Engine.Frame(GameScene.FrameTime);
    }

    public static void StartMatch() => Run(3.1f);

    /// <summary>Moves the player to the cell as the server does, and lets it arrive there.</summary>
    public static void Place(Health player, int x, int y)
    {
        Controller(player).ExecuteKnockback(new Vector2Int(x, y));
        Run(1f);
    }

    public static Vector3 Cell(int x, int y) => GridManager.Instance.GetCellWorldPosition(x, y) + Vector3.forward;

    /// <summary>Spawns one of GameManager's prefabs on a cell as GameManager does.</summary>
    public static GameObject Spawn(string prefabField, int x, int y)
    {
        GameObject spawned = UnityProxy.Instantiate(_prefabs[prefabField], Cell(x, y), Quaternion.identity);
        // Setup is called by reflection on the first NetworkBehaviour of the copy, passing the
        // same cell the copy was placed on.
        Call(spawned.GetComponent<NetworkBehaviour>(), "Setup", new Vector2Int(x, y));
        return spawned;
    }

    public static EnemyBall Ball(Vector3 from, Vector2Int direction, float speed = 8f)
    {
        var ball = UnityProxy.Instantiate(_prefabs["_enemyPrefab"], from, Quaternion.identity).GetComponent<EnemyBall>();
        ball.Initialize(direction, speed);
        return ball;
    }

    public static TMP_Text Text(string field) => Get<TMP_Text>(UIManager.Instance, field);

    public static T Find<T>(string name) where T : Component =>
        Array.Find(UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None), c => c.name == name);

    /// <summary>
    /// GetMethod returns null for an unknown name, which makes Invoke throw NullReferenceException;
    /// an overloaded name throws AmbiguousMatchException.
    /// </summary>
    public static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method, Members).Invoke(target, args);

    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Members).GetValue(target);

    public static void Set(object target, string field, object value) => target.GetType().GetField(field, Members).SetValue(target, value);

    public static string Output(Action action)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        // The finally restores the previous writer even when the action throws, so later tests do
        // not write into a dead StringWriter.
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }
}
