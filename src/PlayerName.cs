using PurrNet;
using UnityEngine;

/// <summary>
/// Ник игрока: владелец при спавне отправляет серверу ник, сохранённый меню, а сервер раздаёт его
/// всем копиям игрока.
/// </summary>
public class PlayerName : NetworkBehaviour
{
    private const string PlayerNameKey = "PlayerName";
    private const string DefaultName = "Player";

    public string DisplayName { get; private set; } = DefaultName;

    protected override void OnSpawned()
    {
        base.OnSpawned();

        if (isOwner)
        {
            SetDisplayName(PlayerPrefs.GetString(PlayerNameKey, DefaultName));
        }
    }

    [ServerRpc]
    private void SetDisplayName(string displayName)
    {
        SetDisplayNameOnClients(displayName);
    }

    [ObserversRpc(bufferLast: true)]
    private void SetDisplayNameOnClients(string displayName)
    {
        DisplayName = displayName;
    }
}
