/*
 * Runs one grid-based networked player: the owner reads keys, moves a locally predicted cell at
 * once and asks the server to confirm, while the server checks each request and writes the synced
 * cell, flip flag and stun timer. Every peer glides the transform toward a cell each frame; the
 * owner targets its prediction and other peers target the synced value. A rejected move is undone
 * by a targeted RPC that resets the prediction, and any change to the synced cell also overwrites
 * it. Punches run only on the server, which may knock the target back one more cell or damage it,
 * then stuns both players and tells all observers to play effects.
 */
using PurrNet;
using System.Collections;
using TMPro;
using UnityEngine;

public class PlayerController : NetworkBehaviour
{
    #region Serialized Fields

    [Header("Movement Settings")]
    [SerializeField] private float _moveSpeed = 8f;
    [SerializeField] private float _moveCooldown = 0.05f;
    [SerializeField] private float _zOffset = 1f;

    [Header("Punch Settings")]
    [SerializeField] private float _punchCooldown = 1f;
    [SerializeField] private float _missStunDuration = 0.2f;
    [SerializeField] private float _hitStunDuration = 0.8f;
    [SerializeField] private int _blockedKnockbackDamage = 1;

    [Header("Punch Visual Animation")]
    [SerializeField] private float _punchSpinDuration = 0.2f;
    [SerializeField] private float _punchSpinAngle = 360f;

    [Header("Camera Shake Settings")]
    [SerializeField] private float _hitShakeDuration = 0.2f;
    [SerializeField] private float _hitShakeAmplitude = 0.5f;

    [Header("Procedural Wobble Animation")]
    [SerializeField] private float _wobbleAngle = 12f; // Angle maksimum kemiringan tubuh
    [SerializeField] private float _wobbleSpeed = 25f; // Kecepatan frekuensi ombak

    [Header("Visual & Animation Settings")]
    [SerializeField] private Transform _visualBody;
    private SpriteRenderer _spriteRenderer;
    [SerializeField] private Sprite _spriteIdleDown;
    [SerializeField] private Sprite _spriteIdleUp;
    [SerializeField] private Sprite _spriteIdleLeft;
    [SerializeField] private Sprite _spriteIdleRight;

    [Header("World UI / Network Visuals")]
    [SerializeField] private TextMeshPro _stunnedWorldText;

    private float _wobbleTimer = 0f;
    /// <summary>
    /// Only the server writes this; for the owner, each change overwrites _predictedGridPos through
    /// OnGridPositionChanged.
    /// </summary>
    [SerializeField] private SyncVar<Vector2Int> _gridPosition = new SyncVar<Vector2Int>(Vector2Int.zero);
    [SerializeField] private SyncVar<bool> _isFlipped = new SyncVar<bool>(false);
    /// <summary>
    /// Stun state comes from this timer's remaining time, so every peer sees the same IsStunned
    /// without a separate flag.
    /// </summary>
    [SerializeField] private SyncTimer _stunTimerNet = new SyncTimer();

    public Vector2Int GridPosition => _gridPosition.value;
    public bool IsStunned => _stunTimerNet.remaining > 0f;

    #endregion

    #region Private Fields

    public enum MoveDirection { Up, Down, Left, Right, Idle }

    /// <summary>
    /// The owner's guessed cell, which runs ahead of _gridPosition until the server confirms or
    /// corrects it.
    /// </summary>
    private Vector2Int _predictedGridPos;
    private float _nextMoveTime;
    private float _nextPunchTime;
    /// <summary>
    /// A server-side cooldown kept apart from _nextPunchTime, so the server limits punch requests
    /// whatever the client's own timer says.
    /// </summary>
    private float _serverNextPunchTime;
    private bool _hasInitialPosition = false;

    private bool _isInitialized = false;
    private bool _isMoving = false;
    private bool _isPunchingAnim = false;

    private MoveDirection _currentFacingDirection = MoveDirection.Down;

    #endregion

    #region Initialization

    protected override void OnSpawned()
    {
        base.OnSpawned();

        if (_visualBody != null)
        {
            _spriteRenderer = _visualBody.GetComponent<SpriteRenderer>();
        }

        _gridPosition.onChanged += OnGridPositionChanged;
        _isFlipped.onChanged += OnFlipStateChanged;

        // The owner picks a random free cell on its own side, and RequestSetInitialPosition checks
        // it again on the server.
        if (isOwner)
        {
            _predictedGridPos = _gridPosition.value;
            RequestSetInitialPosition(GridManager.Instance.GetRandomFreeCell());
        }

        // Placing the player at spawn also sets _isInitialized, so Update's first frame moves it
        // smoothly instead of jumping.
        SnapToGridPosition(_gridPosition.value);
        UpdateSpriteFlip(_isFlipped.value);
        UpdateStunVisual(IsStunned);
    }

    protected override void OnDestroy()
    {
        // Unsubscribing stops the synced fields from calling into a destroyed component.
        base.OnDestroy();
        _gridPosition.onChanged -= OnGridPositionChanged;
        _isFlipped.onChanged -= OnFlipStateChanged;
    }

    #endregion

    #region Update Loop

    private void Update()
    {
        if (GridManager.Instance == null)
        {
            return;
        }

        UpdateStunVisual(IsStunned);

        // The owner follows its prediction so its input shows up at once; other peers follow only
        // what the server confirmed.
        Vector2Int targetForVisual = isOwner ? _predictedGridPos : _gridPosition.value;
        Vector3 targetWorldPos = GridManager.Instance.GetCellWorldPosition(targetForVisual.x, targetForVisual.y);
        targetWorldPos.z = _zOffset;

        #region Visual Movement & Wobble

        if (!_isInitialized)
        {
            transform.position = targetWorldPos;
            _isInitialized = true;
        }
        else
        {
            transform.position = Vector3.MoveTowards(
                transform.position,
                targetWorldPos,
                _moveSpeed * Time.deltaTime
            );

            // The 0.001 tolerance snaps the last tiny gap shut, so a move is treated as finished
            // and the move cooldown can begin.
            if (Vector3.Distance(transform.position, targetWorldPos) <= 0.001f)
            {
                transform.position = targetWorldPos;

                // Arrival is counted only once per move; the move cooldown starts when the glide
                // ends, not when the key is pressed.
                if (_isMoving)
                {
                    _isMoving = false;
                    _nextMoveTime = Time.time + _moveCooldown;

                    // A running punch spin owns the body's rotation, so the wobble reset waits
                    // until PunchSpinRoutine ends it.
                    if (!_isPunchingAnim)
                    {
                        ResetVisualRotation();
                    }

                    SetVisualState(_currentFacingDirection, false);
                }
            }
            else
            {
                // The facing comes from the world-space gap, so non-owners, whose moves come from
                // the server, also turn toward where they are going.
                if (!_isMoving)
                {
                    _isMoving = true;

                    Vector3 moveVec = targetWorldPos - transform.position;
                    _currentFacingDirection = GetDirectionFromVector(moveVec);

                    SetVisualState(_currentFacingDirection, true);
                }

                if (!_isPunchingAnim)
                {
                    AnimateMovementWobble();
                }
            }
        }

        #endregion

        if (!isOwner)
        {
            return;
        }

        if (UIManager.Instance != null)
        {
            bool isPunchReady = Time.time >= _nextPunchTime && !IsStunned;
            UIManager.Instance.SetPunchReadyText(isPunchReady);
        }

        // Input is read only when the player is standing still, off cooldown and not stunned, so
        // the prediction is never more than one cell ahead of the synced cell.
        if (_isMoving || Time.time < _nextMoveTime || IsStunned)
        {
            return;
        }

        HandleInput();
    }

    #endregion

    #region Input Handling

    private void HandleInput()
    {
        int dx = 0;
        int dy = 0;

        // The else-if chain reads one key at a time, checked in the order up, down, left, right,
        // so dir always has exactly one nonzero part and length 1.
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            dy = 1;
        }
        else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            dy = -1;
        }
        else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            dx = 1;
        }
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            dx = -1;
        }

        if (dx == 0 && dy == 0)
        {
            return;
        }

        MoveDirection direction = GetDirectionFromInput(dx, dy);
        Vector2Int dir = new Vector2Int(dx, dy);

        // While Space is held, a direction key aims a punch instead of moving, and the method
        // returns even when the punch is on cooldown, so the player does not walk.
        if (Input.GetKey(KeyCode.Space))
        {
            if (Time.time >= _nextPunchTime)
            {
                _nextPunchTime = Time.time + _punchCooldown;

                _currentFacingDirection = direction;
                SetVisualState(_currentFacingDirection, false);

                RequestPunchServerRpc(dir);
            }

            return;
        }

        // The step is taken from the predicted cell. Because input waits for arrival, that cell is
        // normally the synced one, and the server checks against it.
        Vector2Int targetCell = _predictedGridPos + dir;

        if (GridManager.Instance.CanMoveToCell(targetCell, this))
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayMoveSound();
            }

            _currentFacingDirection = direction;
            SetVisualState(_currentFacingDirection, true);

            // The prediction changes before the server answers. A rejection brings it back through
            // TargetSyncPositionRpc.
            _predictedGridPos = targetCell;

            RequestMoveServerRpc(targetCell);
        }
    }

    #endregion

    #region Stun & Knockback Methods

    /// <summary>
    /// A stun can only be lengthened. For example, with 0.5 s remaining, ApplyStun(0.2) does
    /// nothing and ApplyStun(0.8) restarts the timer at 0.8 s. Calls on clients have no effect.
    /// </summary>
    public void ApplyStun(float duration)
    {
        if (isServer && duration > _stunTimerNet.remaining)
        {
            _stunTimerNet.StartTimer(duration);
        }
    }

    /// <summary>
    /// Server only. The cell is written as given, so the caller must check it first, as
    /// RequestPunchServerRpc does with CanBeKnockedBackTo.
    /// </summary>
    public void ExecuteKnockback(Vector2Int newGridPos)
    {
        if (!isServer)
        {
            return;
        }

        _gridPosition.value = newGridPos;
    }

    #endregion

    #region Client RPCs

    [ServerRpc(requireOwnership = true)]
    private void RequestPunchServerRpc(Vector2Int direction)
    {
        if (GridManager.Instance == null)
        {
            return;
        }

        // Rejects any direction that is not a single orthogonal step, such as (1,1) or (0,2).
        if (Mathf.Abs(direction.x) + Mathf.Abs(direction.y) != 1)
        {
            return;
        }

        if (IsStunned || Time.time < _serverNextPunchTime)
        {
            return;
        }

        _serverNextPunchTime = Time.time + _punchCooldown;

        // Aims from the synced cell, not from the client's prediction.
        Vector2Int targetCell = _gridPosition.value + direction;
        PlayerController targetPlayer = GridManager.Instance.GetPlayerAtCell(targetCell);

        // The spin effect plays for every punch, hit or miss.
        ObserversPlayPunchFxRpc();

        if (targetPlayer != null && targetPlayer != this)
        {
            // Knockback pushes the target one more cell in the punch direction. For example,
            // attacker at (2,2) punching (1,0) hits (3,2) and tries to move the target to (4,2).
            Vector2Int knockbackCell = targetCell + direction;

            if (GridManager.Instance.CanBeKnockedBackTo(knockbackCell))
            {
                targetPlayer.ExecuteKnockback(knockbackCell);
            }
            else
            {
                // If the target can't be pushed there, it takes _blockedKnockbackDamage instead,
                // and only if it has a Health component.
                Health health;
                targetPlayer.TryGetComponent(out health);

                health?.TakeDamage(_blockedKnockbackDamage);
            }

            targetPlayer.ApplyStun(_hitStunDuration);
            // A hit stuns the attacker with the same short _missStunDuration as a miss, which
            // limits how fast punches can follow each other.
            ApplyStun(_missStunDuration);

            ObserversTriggerHitShakeRpc();
        }
        else
        {
            ApplyStun(_missStunDuration);
        }
    }

    #endregion

    #region Observers RPCs

    [ObserversRpc]
    private void ObserversPlayPunchFxRpc()
    {
        StartCoroutine(PunchSpinRoutine());
    }

    [ObserversRpc]
    private void ObserversTriggerHitShakeRpc()
    {
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.Shake(_hitShakeDuration, _hitShakeAmplitude);
        }
    }

    #endregion

    #region Target RPCs

    [TargetRpc]
    private void TargetSyncPositionRpc(PlayerID target, Vector2Int correctPos)
    {
        // Throws away the owner's prediction and returns it to the server's cell.
        _predictedGridPos = correctPos;
    }

    #endregion

    #region Server RPCs

    [ServerRpc(requireOwnership = true)]
    private void RequestSetFlipServerRpc(bool flipped)
    {
        // Sets whatever the owner sends; observers update their sprite through OnFlipStateChanged.
        _isFlipped.value = flipped;
    }

    [ServerRpc(requireOwnership = true)]
    private void RequestMoveServerRpc(Vector2Int targetPos)
    {
        if (GridManager.Instance == null)
        {
            return;
        }

        if (IsStunned)
        {
            TargetSyncPositionRpc(owner.Value, _gridPosition.value);
            return;
        }

        // Measures the Manhattan distance from the synced cell. For example, from (2,3) to (3,3)
        // gives 1 and is allowed; to (3,4) gives 2 and is sent back.
        int dx = Mathf.Abs(targetPos.x - _gridPosition.value.x);
        int dy = Mathf.Abs(targetPos.y - _gridPosition.value.y);
        
        if (dx + dy != 1)
        {
            TargetSyncPositionRpc(owner.Value, _gridPosition.value);
            return;
        }

        if (GridManager.Instance.CanMoveToCell(targetPos, this))
        {
            _gridPosition.value = targetPos;
        }
        else
        {
            TargetSyncPositionRpc(owner.Value, _gridPosition.value);
        }
    }

    #endregion

    #region Owner RPCs

    [ServerRpc(requireOwnership = true)]
    private void RequestSetInitialPosition(Vector2Int startPos)
    {
        // On the server, only the first request per instance is used, so later calls can't
        // teleport the player.
        if (_hasInitialPosition || GridManager.Instance == null)
        {
            return;
        }

        _hasInitialPosition = true;

        // If the client's chosen cell is taken by the time the request arrives, the server picks
        // another free cell.
        if (!GridManager.Instance.CanMoveToCell(startPos, this))
        {
            startPos = GridManager.Instance.GetRandomFreeCell();
        }

        _gridPosition.value = startPos;
    }

    #endregion

    #region Animation & Visual

    private IEnumerator PunchSpinRoutine()
    {
        _isPunchingAnim = true;
        float elapsed = 0f;

        // On the last frame, elapsed can go past the duration, so the angle can overshoot
        // _punchSpinAngle slightly before the reset. A duration of 0 skips the loop entirely.
        while (elapsed < _punchSpinDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / _punchSpinDuration;
            float angle = t * _punchSpinAngle;

            if (_visualBody != null)
            {
                _visualBody.localRotation = Quaternion.Euler(0f, 0f, angle);
            }

            yield return null;
        }

        ResetVisualRotation();
        _isPunchingAnim = false;
    }

    private void AnimateMovementWobble()
    {
        if (_visualBody == null)
        {
            return;
        }

        // Tilts the body back and forth on a sine wave. With speed 25 the phase moves 25 rad per
        // second, about 4 swings per second, between -12° and +12° at the default angle.
        _wobbleTimer += (Time.deltaTime * _wobbleSpeed);
        float zAngle = Mathf.Sin(_wobbleTimer) * _wobbleAngle;
        _visualBody.localRotation = Quaternion.Euler(0f, 0f, zAngle);
    }

    private void ResetVisualRotation()
    {
        if (_visualBody != null)
        {
            // Clearing the timer starts every wobble at 0°, so the body doesn't jerk when the next
            // move begins.
            _wobbleTimer = 0f;
            _visualBody.localRotation = Quaternion.identity;
        }
    }

    private void SetVisualState(MoveDirection direction, bool isWalking)
    {
        if (_spriteRenderer == null)
        {
            return;
        }

        Sprite targetSprite = null;

        // Left and Right also set the horizontal flip; Up and Down keep the current flip.
        if (direction == MoveDirection.Left)
        {
            SetFlipState(true);
        }
        else if (direction == MoveDirection.Right)
        {
            SetFlipState(false);
        }

        switch (direction)
        {
            case MoveDirection.Up: 
                targetSprite = _spriteIdleUp; 
                break;
            case MoveDirection.Down: 
                targetSprite = _spriteIdleDown; 
                break;
            case MoveDirection.Left: 
                targetSprite = _spriteIdleLeft; 
                break;
            case MoveDirection.Right: 
                targetSprite = _spriteIdleRight; 
                break;
        }

        // Idle, or a sprite left unassigned, keeps the current sprite.
        if (targetSprite != null)
        {
            _spriteRenderer.sprite = targetSprite;
        }
    }

    private void SetFlipState(bool flipped)
    {
        UpdateSpriteFlip(flipped);

        // Only the owner sends the flip, and only when it differs from the synced value, so
        // walking in the same direction does not send repeated RPCs.
        if (isOwner && _isFlipped.value != flipped)
        {
            RequestSetFlipServerRpc(flipped);
        }
    }

    private void OnFlipStateChanged(bool newFlippedState)
    {
        UpdateSpriteFlip(newFlippedState);
    }

    private void UpdateStunVisual(bool isStunned)
    {
        if (_stunnedWorldText != null)
        {
            // Called every frame from Update, so the label follows the synced stun timer on every
            // peer.
            _stunnedWorldText.gameObject.SetActive(isStunned);

            if (isStunned)
            {
            	_stunnedWorldText.text = "STUNNED";
            }
        }
    }

    private void UpdateSpriteFlip(bool flipped)
    {
        if (_spriteRenderer != null)
        {
            _spriteRenderer.flipX = flipped;
        }
    }

    private MoveDirection GetDirectionFromInput(int x, int y)
    {
        if (y > 0) return MoveDirection.Up;
        if (y < 0) return MoveDirection.Down;
        if (x > 0) return MoveDirection.Left;
        if (x < 0) return MoveDirection.Right;

        return MoveDirection.Idle;
    }

    private MoveDirection GetDirectionFromVector(Vector3 moveVec)
    {
        // A tie between |x| and |y| counts as horizontal, and a zero x then counts as Right.
        // Update calls this only once the gap is larger than 0.001.
        if (Mathf.Abs(moveVec.y) > Mathf.Abs(moveVec.x))
        {
            return moveVec.y > 0f 
                ? MoveDirection.Up 
                : MoveDirection.Down;
        }
        else
        {
            return moveVec.x > 0f 
                ? MoveDirection.Left 
                : MoveDirection.Right;
        }
    }

    #endregion

    #region Class Helpers

    private void OnGridPositionChanged(Vector2Int newPos)
    {
        // Non-owners follow _gridPosition directly in Update, so only the owner needs its
        // prediction replaced.
        if (isOwner)
        {
            _predictedGridPos = newPos;
        }
    }

    private void SnapToGridPosition(Vector2Int pos)
    {
        if (GridManager.Instance != null)
        {
            Vector3 targetPos = GridManager.Instance.GetCellWorldPosition(pos.x, pos.y);
            targetPos.z = _zOffset;
            
            transform.position = targetPos;
            _isInitialized = true;
            // Also sets the prediction so the owner's first glide in Update starts from this cell.
            _predictedGridPos = pos;
            _isMoving = false;

            if (_visualBody != null)
            { 
                ResetVisualRotation();
                // A snap always faces the player down, whatever direction it was facing before.
                _currentFacingDirection = MoveDirection.Down;
                SetVisualState(_currentFacingDirection, false);
            }
        }
    }

    #endregion
}
