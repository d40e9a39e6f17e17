using PurrNet;
using UnityEngine;
using System;

[System.Serializable]
public class Health : NetworkBehaviour, IDamageable
{
    [Header("Health Settings")]
    [SerializeField] private int _maxHealth = 3;
    [SerializeField] private float _invulnerabilityDuration = 1f; // Bắt buộc để tránh sát thương liên tục trong 1 frame
    
    [Header("Visual & Flash References")]
    [SerializeField] private Transform _visualBody;
    [SerializeField] private float _flashDuration = 0.15f;
    [SerializeField] private Color _damageFlashColor = Color.white;
    [SerializeField] private Color _healFlashColor = Color.green;
    [SerializeField] private Sprite _shieldSprite;

    // --- Đồng bộ trạng thái (SyncVar) ---
    [SerializeField] private SyncVar<int> _currentHealth = new SyncVar<int>(3);
    [SerializeField] private SyncVar<bool> _isShielded = new SyncVar<bool>(false);

    // Quản lý hiệu ứng nháy hình
    private SpriteRenderer _spriteRenderer;
    private Color _originalColor = Color.white;
    private Sprite _cachedDefaultSprite;
    private Coroutine _flashCoroutine;

    // Thời gian bất tử và lá chắn
    private float _invulnerableUntil = 0f;
    private float _shieldUntil = 0f;
    private Coroutine _shieldCoroutine;

    // --- Theo dõi sự thay đổi giá trị ---
    private int _lastHealth;

    // Sự kiện gửi cho UI hoặc các module ngoài
    public event Action<int> OnHealthChanged;
    public event Action<bool> OnShieldStateChanged;
    public event Action OnDeath;

    public int CurrentHealth => _currentHealth.value;
    public int MaxHealth => _maxHealth;
    public bool IsShielded => _isShielded.value;

    protected override void OnSpawned()
    {
        base.OnSpawned();

        // 1. Khởi tạo thành phần Visual
        if (_visualBody != null)
        {
            _spriteRenderer = _visualBody.GetComponent<SpriteRenderer>();
            if (_spriteRenderer != null)
            {
                _originalColor = _spriteRenderer.color;
            }
        }

        // 2. Khởi tạo SyncVar và bắt sự kiện đổi máu
        _lastHealth = _currentHealth.value;
        _currentHealth.onChanged += OnHealthSyncVarChanged;
        _isShielded.onChanged += OnShieldSyncVarChanged;

        if (isServer)
        {
            // Gán mặc định trên Server
            _currentHealth.value = _maxHealth;
            _isShielded.value = false;
            
            // Đăng ký vào hệ thống quản lý Game
            GameManager.Instance.RegisterPlayer(this);
        }

        // 3. Cập nhật UI ban đầu cho Local Client
        if (isOwner)
        {
            UIManager.Instance?.UpdateHPUI(_currentHealth.value);
            UIManager.Instance?.SetShieldActive(_isShielded.value);
        }

        UpdateShieldVisual(_isShielded.value);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _currentHealth.onChanged -= OnHealthSyncVarChanged;
        _isShielded.onChanged -= OnShieldSyncVarChanged;
    }

    private void Update()
    {
        if (!isOwner || !isSpawned) return;

        if (Input.GetKeyDown(KeyCode.E))
        {
            TakeDamage(1);
        }
    }

    // =========================================================
    // PUBLIC METHODS (Gọi bởi các thực thể khác qua Interface IDamageable)
    // =========================================================

    public void TakeDamage(int amount = 1)
    {
        if (!GameManager.Instance.IsGameActive) return;
        if (amount <= 0) return;
        // Mọi yêu cầu trừ máu đều phải thông qua RPC gửi lên Server
        RequestTakeDamageServerRpc(amount);
    }

    public void Heal(int amount = 1)
    {
        if (amount <= 0) return;
        HealServer(amount);
    }

    public void ActivateShield(float duration)
    {
        if (duration <= 0f) return;
        ActivateShieldServer(duration);
    }

    // =========================================================
    // SERVER AUTHORITATIVE RPCs & SERVER-ONLY METHODS
    // =========================================================

    [ServerRpc]
    private void RequestTakeDamageServerRpc(int amount)
    {
        // Nếu Player đã chết hoặc đang trong thời gian bất tử => Bỏ qua
        if (_currentHealth.value <= 0 || Time.time < _invulnerableUntil)
            return;
        
        // Kiểm tra lá chắn: Nếu có lá chắn, bỏ qua sát thương
        if (Time.time < _shieldUntil)
            return;

        // Trừ máu trên SyncVar
        _currentHealth.value = Mathf.Max(0, _currentHealth.value - amount);
        _invulnerableUntil = Time.time + _invulnerabilityDuration;

        // Xử lý chết
        if (_currentHealth.value <= 0)
        {
            DieServer();
        }
    }

    [Server]
    private void HealServer(int amount)
    {
        if (_currentHealth.value <= 0) return; // Không hồi máu khi đã chết
        _currentHealth.value = Mathf.Min(_maxHealth, _currentHealth.value + amount);
    }

    [Server]
    private void ActivateShieldServer(float duration)
    {
        if (_currentHealth.value <= 0) return;

        _shieldUntil = Time.time + duration;
        
        // SyncVar tự động bắn sự kiện onChanged cho tất cả clients
        _isShielded.value = true;

        if (_shieldCoroutine != null)
            StopCoroutine(_shieldCoroutine);
            
        _shieldCoroutine = StartCoroutine(ShieldTimerRoutine(duration));
    }

    private System.Collections.IEnumerator ShieldTimerRoutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        _isShielded.value = false;
    }

    // =========================================================
    // CALLBACKS & OBSERVERS RPC
    // =========================================================

    private void OnHealthSyncVarChanged(int newHealth)
    {
        // Trigger Event cho các module khác
        OnHealthChanged?.Invoke(newHealth);

        // Cập nhật UI nếu là client sở hữu
        if (isOwner)
        {
            UIManager.Instance?.UpdateHPUI(newHealth);
        }

        // Phân tích hiệu ứng va chạm/hồi máu dựa trên khoảng cách giá trị mới và cũ
        if (newHealth < _lastHealth && newHealth > 0)
        {
            AudioManager.Instance?.PlayHitSound();
            FlashVisual(_damageFlashColor);
            if (isOwner) CameraShake.Instance?.Shake(0.2f, 2f);
        }
        else if (newHealth > _lastHealth)
        {
            AudioManager.Instance?.PlayHealSound();
            FlashVisual(_healFlashColor);
        }

        _lastHealth = newHealth;
    }

    private void OnShieldSyncVarChanged(bool isShielded)
    {
        OnShieldStateChanged?.Invoke(isShielded);
        
        if (isOwner)
        {
            UIManager.Instance?.SetShieldActive(isShielded);
        }
        
        UpdateShieldVisual(isShielded);
    }

    // =========================================================
    // VISUAL & EFFECTS HANDLERS
    // =========================================================

    private void FlashVisual(Color flashColor)
    {
        if (_spriteRenderer == null) return;

        if (_flashCoroutine != null) StopCoroutine(_flashCoroutine);
        _flashCoroutine = StartCoroutine(FlashRoutine(flashColor));
    }

    private System.Collections.IEnumerator FlashRoutine(Color flashColor)
    {
        _spriteRenderer.color = flashColor;
        yield return new WaitForSeconds(_flashDuration);
        _spriteRenderer.color = _originalColor;
    }

    private void UpdateShieldVisual(bool isShielded)
    {
        if (_spriteRenderer == null || _shieldSprite == null) return;

        if (isShielded)
        {
            _cachedDefaultSprite = _spriteRenderer.sprite;
            _spriteRenderer.sprite = _shieldSprite;
        }
        else
        {
            if (_cachedDefaultSprite != null)
                _spriteRenderer.sprite = _cachedDefaultSprite;
        }
    }

    // =========================================================
    // DEATH SERVER SIDE & OBSERVERS
    // =========================================================

    private void DieServer()
    {
        // Đồng bộ hiệu ứng chết cho tất cả mọi người
        BroadcastDeathObserversRpc();
        
        // Hủy vật thể mạng ngay lập tức
        Destroy(gameObject);

        // Thông báo cho GameManager để kiểm tra điều kiện thắng/thua hoặc respawn
        GameManager.Instance.RegisterPlayerDeath(this);
    }

    [ObserversRpc(runLocally: true)]
    private void BroadcastDeathObserversRpc()
    {
        // Gửi sự kiện death cho các System khác (như ScreenManager)
        OnDeath?.Invoke();

        // Chạy hiệu ứng âm thanh/rung màn hình chung
        AudioManager.Instance?.PlayHitSound();
        AudioManager.Instance?.PlayDeathSound();
        if (isOwner) CameraShake.Instance?.Shake(1f, 3f);
    }
}
