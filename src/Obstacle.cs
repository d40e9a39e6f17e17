/*
 * Runs a networked grid obstacle whose health is decided on the server and mirrored to clients. On
 * the server, Setup stores the grid cell, fills health and marks the cell occupied. TakeDamage
 * lowers health and at zero calls DestroyObstacle, which frees the cell, broadcasts destroy
 * effects and destroys the object once the shrink tween ends. Every peer reacts to synced health
 * changes by comparing against _lastHealth to play hit feedback. Setup must run before damage so
 * _gridPos names the right cell.
 */
using PurrNet;
using UnityEngine;

[System.Serializable]
public class Obstacle : NetworkBehaviour
{
    [Header("Obstacle Setup")]
    [SerializeField] private int _maxHealth = 3;
    [SerializeField] private SpriteRenderer _spriteRenderer;
    [SerializeField] private Sprite _damagedSprite;
    
    [Header("LeanTween Animations")]
    [SerializeField] private float _hitPunchScale = 0.2f;
    [SerializeField] private float _hitDuration = 0.15f;
    [SerializeField] private float _destroyDuration = 0.3f;

    // --- Đồng bộ trạng thái (SyncVar) ---
    [SerializeField] private SyncVar<int> _currentHealth = new SyncVar<int>(3);
    [SerializeField] private SyncVar<Vector2Int> _gridPos = new SyncVar<Vector2Int>();

    // Dùng để theo dõi sự thay đổi Health cua Client
    private int _lastHealth;
    private Vector3 _initialScale;

    public int CurrentHealth => _currentHealth.value;

    protected override void OnSpawned()
    {
        base.OnSpawned();
        // Scale is cached before any tween runs, so hit animations always reset to the true
        // resting size.
        _initialScale = transform.localScale;
        // Seeding from the synced value lets the first change be compared against real health
        // instead of zero.
        _lastHealth = _currentHealth.value;

        _currentHealth.onChanged += OnHealthSyncVarChanged;

        if (_spriteRenderer == null)
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing stops SyncVar updates from reaching a destroyed object.
        _currentHealth.onChanged -= OnHealthSyncVarChanged;
        
        // Hủy LeanTween đi kèm theo object để dọn rác bộ nhớ
        LeanTween.cancel(gameObject);
    }

    // =========================================================
    // SERVER SIDE LOGIC & SETUP
    // =========================================================

    public void Setup(Vector2Int gridPos)
    {
        // Calls from clients are ignored; only the server writes synced state.
        if (!isServer) return;

        _gridPos.value = gridPos;
        _currentHealth.value = _maxHealth;

        // 1 được định nghĩa là Trạng thái có vật cản trong GridManager
        if (GridManager.Instance != null)
        {
            GridManager.Instance.RequestSetCellState(gridPos.x, gridPos.y, 1);
        }
    }

    public void TakeDamage(int damage = 1)
    {
        // Health is not clamped, so 3 damage against 1 health leaves -2; the entry check stops a
        // second DestroyObstacle call.
        if (!isServer || _currentHealth.value <= 0) return;

        _currentHealth.value -= damage;

        if (_currentHealth.value <= 0)
        {
            DestroyObstacle();
        }
    }

    // =========================================================
    // SYNCVAR CALLBACKS & VISUAL EFFECTS
    // =========================================================

    private void OnHealthSyncVarChanged(int newHp)
    {
        // Đổi texture nứt vỡ khi máu còn 1
        if (newHp == 1 && _damagedSprite != null && _spriteRenderer != null)
        {
            _spriteRenderer.sprite = _damagedSprite;
        }

        // Kích hoạt hiệu ứng và âm thanh khi bị đánh (máu giảm nhưng chưa chết)
        if (newHp < _lastHealth && newHp > 0)
        {
            // Example: going from 3 to 2 plays these effects, while 1 to 0 does not, because the
            // destroy broadcast covers that case.
            AudioManager.Instance?.PlayObstacleHitSound();
            VFXManager.Instance?.PlayHitEffect(transform.position);
            PlayHitAnimation();
        }

        _lastHealth = newHp;
    }

    private void PlayHitAnimation()
    {
        // Cancelling and resetting first keeps rapid hits from stacking scale growth.
        LeanTween.cancel(gameObject);
        transform.localScale = _initialScale;
        LeanTween.scale(gameObject, _initialScale * (1f + _hitPunchScale), _hitDuration * 0.5f)
                 .setEasePunch()
                 .setOnComplete(() => transform.localScale = _initialScale);
    }

    // =========================================================
    // DESTROYING LOGIC
    // =========================================================

    public void DestroyObstacle()
    {
        if (!isServer) return;

        // 0 được định nghĩa là Trạng thái trống trong GridManager
        if (GridManager.Instance != null)
        {
            GridManager.Instance.RequestSetCellState(_gridPos.value.x, _gridPos.value.y, 0);
        }

        // Because runLocally is set, the server also plays the effects it sends.
        BroadcastDestroyEffectsObserversRpc();

        // The delay matches the tween length so the shrink and fade finish before removal.
        Destroy(gameObject, _destroyDuration);
    }

    [ObserversRpc(runLocally: true)]
    private void BroadcastDestroyEffectsObserversRpc()
    {
        AudioManager.Instance?.PlayObstacleDestroySound();
        VFXManager.Instance?.PlayObstacleDestroyEffect(transform.position);

        // Any hit punch still running is cancelled so it cannot fight the shrink tween.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.zero, _destroyDuration).setEaseInBack();
        if (_spriteRenderer != null)
        {
            LeanTween.alpha(gameObject, 0f, _destroyDuration);
        }
    }
}
