/*
 * Checks the game rules against the scene that Play builds: grid bounds and occupancy, server-side
 * move and punch checks, damage, healing, the end of a match, spawn timing and caps, ball speed
 * growth, UI rounding and the move-direction packer. Each test starts with Load, which gives it a
 * fresh scene. Most tests also call Without, so that random spawns do not interfere with the state
 * they assert. Time passes only through Run, so every delay is measured in engine frames.
 */
using System.Collections.Generic;
using System.Linq;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;
using Xunit;
using static Play;
using MoveDirection = PlayerController.MoveDirection;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Grid_BoundsWalkableStatesOccupiedCellsAndKnockbackTargets()
    {
        Load();
        GridManager grid = GridManager.Instance;
        Place(P1, 2, 2);

        // Column 4 is valid and column 5 is not, so the grid is five cells wide; an off-grid cell
        // reports state -1.
        Assert.True(grid.IsValidCoord(4, 0));
        Assert.False(grid.IsValidCoord(5, 0) || grid.IsValidCoord(0, -1));
        Assert.Equal(-1, grid.GetCellState(5, 0));
        // State 3 counts as walkable and state 1 as blocked, as the next two assertions show.
        grid.RequestSetCellState(1, 1, 3);
        grid.RequestSetCellState(1, 2, 1);
        Assert.True(grid.IsCellWalkable(1, 1));
        Assert.False(grid.IsCellWalkable(1, 2));

        Assert.True(grid.CanMoveToCell(new Vector2Int(2, 2), Controller(P1)));
        // Cell (0,0) is refused because the remote player stands there, which the assertion on
        // GetPlayerAtCell confirms.
        Assert.False(grid.CanMoveToCell(new Vector2Int(0, 0), Controller(P1)));
        Assert.False(grid.CanMoveToCell(new Vector2Int(1, 2), Controller(P1)));
        Assert.Same(Controller(P2), grid.GetPlayerAtCell(Vector2Int.zero));

        Assert.True(grid.CanBeKnockedBackTo(new Vector2Int(3, 2)));
        // Knockback is refused onto an occupied cell (the player's own), a blocked cell and a cell
        // off the grid.
        Assert.False(grid.CanBeKnockedBackTo(new Vector2Int(2, 2)));
        Assert.False(grid.CanBeKnockedBackTo(new Vector2Int(1, 2)));
        Assert.False(grid.CanBeKnockedBackTo(new Vector2Int(2, 5)));
    }

    [Fact]
    public void ServerMove_RefusesNotAdjacentStunnedAndBlocked_AndCorrectsTheOwner()
    {
        Load();
        Without();
        Place(P1, 2, 2);
        PlayerController player = Controller(P1);

        // The prediction is set to a cell two rows away; the server refuses the non-adjacent move
        // and resets the prediction to the authoritative cell.
        Set(player, "_predictedGridPos", new Vector2Int(2, 4));
        Call(player, "RequestMoveServerRpc", new Vector2Int(2, 4));
        Assert.Equal(new Vector2Int(2, 2), player.GridPosition);
        Assert.Equal(new Vector2Int(2, 2), Get<Vector2Int>(player, "_predictedGridPos"));

        GridManager.Instance.RequestSetCellState(2, 3, 1);
        Call(player, "RequestMoveServerRpc", new Vector2Int(2, 3));
        Assert.Equal(new Vector2Int(2, 2), player.GridPosition);

        // While stunned the move is refused; after 0.6 s the 0.5 s stun has ended and the same
        // move is accepted.
        player.ApplyStun(0.5f);
        Call(player, "RequestMoveServerRpc", new Vector2Int(1, 2));
        Assert.Equal(new Vector2Int(2, 2), player.GridPosition);
        Run(0.6f);
        Call(player, "RequestMoveServerRpc", new Vector2Int(1, 2));
        Assert.Equal(new Vector2Int(1, 2), player.GridPosition);
    }

    [Fact]
    public void Punch_MissStunsTheAttacker_ServerCooldownRefusesASecondPunch()
    {
        Load();
        Without();
        StartMatch();
        Place(P1, 2, 2);
        PlayerController player = Controller(P1);

        // Space pressed with W in the same frame punches up into an empty cell; the miss stuns the
        // attacker and leaves the other player untouched.
        Run(GameScene.FrameTime, KeyCode.Space, KeyCode.W);
        Assert.True(player.IsStunned);
        Assert.False(Controller(P2).IsStunned);
        Run(0.3f);
        Assert.False(player.IsStunned);

        // The stun has already ended here, so a punch accepted now would stun again; the attacker
        // stays unstunned because the cooldown refused it. After one more second the punch goes
        // through and misses.
        Call(player, "RequestPunchServerRpc", Vector2Int.up);
        Assert.False(player.IsStunned);
        Run(1f);
        Call(player, "RequestPunchServerRpc", Vector2Int.up);
        Assert.True(player.IsStunned);
    }

    [Fact]
    public void Damage_OnlyInAMatch_InvulnerableForASecond_BlockedByAShield()
    {
        Load();
        Without();
        // Damage before the match starts is ignored, so health stays at the starting 3.
        P1.TakeDamage(1);
        Assert.Equal(3, P1.CurrentHealth);

        StartMatch();
        P1.TakeDamage(1);
        // The second hit lands inside the invulnerability window, so only one point is lost;
        // waiting 1.05 s clears the window.
        P1.TakeDamage(1);
        Assert.Equal(2, P1.CurrentHealth);
        Run(1.05f);
        P1.TakeDamage(1);
        Assert.Equal(1, P1.CurrentHealth);

        Run(1.05f);
        // Even after the invulnerability wait, the shield absorbs the hit.
        P1.ActivateShield(5f);
        P1.TakeDamage(1);
        Assert.Equal(1, P1.CurrentHealth);
    }

    [Fact]
    public void Heal_CappedAtTheMaximum_FlashesGreen_RefusedWhenDead()
    {
        Load();
        Without();
        StartMatch();
        P1.Heal(1);
        Assert.Equal(3, P1.CurrentHealth);

        P1.TakeDamage(1);
        // Health goes from 2 up to 5, and is capped back to the maximum of 3.
        P1.Heal(5);
        Assert.Equal(3, P1.CurrentHealth);
        Assert.Equal(Color.green, GameScene.LocalPlayer.transform.Find("Visual").Find("Body").GetComponent<SpriteRenderer>().color);

        // The wait clears invulnerability, so all 3 damage lands; a heal at 0 health is refused.
        Run(1.05f);
        P1.TakeDamage(3);
        P1.Heal(1);
        Assert.Equal(0, P1.CurrentHealth);
    }

    [Fact]
    public void End_NobodyLeftWinsAsNobody()
    {
        // Without a remote player, nobody is left once P1 dies, and the winner text shows the
        // placeholder name for nobody.
        Load(remotePlayer: false);
        Without();
        StartMatch();
        P1.TakeDamage(3);
        Run(0.1f);
        Assert.Equal("Никто WON IN THIS MATCH!", Text("WinnerText").text);
    }

    [Fact]
    public void Spawning_HeavyObstaclesAndShieldsOnlyAfterTheirDelays_AtMostSevenObstaclesAndTwoBonuses()
    {
        Load();
        Without("_enemyPrefab");
        // With both chances at 1, each obstacle spawned after its delay is heavy and each bonus
        // spawned after its delay is a shield, so survival time alone decides the type.
        Set(GameManager.Instance, "_heavyObstacleChance", 1f);
        Set(GameManager.Instance, "_shieldBonusChance", 1f);
        var seen = new Dictionary<NetworkBehaviour, float>();
        // Each spawned object is recorded once, together with the survival time at which it was
        // first seen.
        for (float t = 0f; t < 70f; t += GameScene.FrameTime)
        {
            Run(GameScene.FrameTime);
            foreach (var spawned in Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None).Where(n => n is Obstacle || n is HealBonus || n is ShieldBonus))
                seen.TryAdd(spawned, GameManager.Instance.SurvivalTime);
        }

        // Obstacles first seen at 15 s or later must be heavy and the earlier ones must not;
        // bonuses switch to shields at 20 s in the same way.
        Assert.All(seen.Where(s => s.Key is Obstacle), s => Assert.Equal(s.Value >= 15f, s.Key.name.StartsWith("HeavyObstacle")));
        Assert.All(seen.Where(s => s.Key is not Obstacle), s => Assert.Equal(s.Value >= 20f, s.Key is ShieldBonus));
        Assert.Contains(seen.Keys, s => s is ShieldBonus);
        // Seven obstacles are alive at the end and seven were ever seen, so none was removed and
        // replaced; only two bonuses appeared in total.
        Assert.Equal(7, Object.FindObjectsByType<Obstacle>(FindObjectsSortMode.None).Length);
        Assert.Equal(7, seen.Keys.Count(s => s is Obstacle));
        Assert.Equal(2, seen.Keys.Count(s => s is not Obstacle));
    }

    [Fact]
    public void EnemyBalls_ComeFasterAndMoreOftenWithTime()
    {
        Load();
        Without("_obstaclePrefab", "_healBonusPrefab", "_shieldBonusPrefab");
        StartMatch();
        // Writing the SyncVar directly jumps the match to 40 s without waiting through the ramp.
        Get<SyncVar<float>>(GameManager.Instance, "_survivalTime").value = 40f;
        var seen = new HashSet<EnemyBall>();
        for (int i = 0; i < 174; i++)
        {
            Run(GameScene.FrameTime);
            seen.UnionWith(Object.FindObjectsByType<EnemyBall>(FindObjectsSortMode.None));
        }

        // Over these 174 frames exactly two balls appear, each with a speed between 18 and 19.
        Assert.Equal(2, seen.Count);
        Assert.All(seen, ball => Assert.InRange(Get<SyncVar<float>>(ball, "_speed").value, 18f, 19f));
    }

    [Fact]
    public void Ui_PreGameRoundsUp_ScoreRoundsDown()
    {
        Load();
        // The pre-game countdown rounds up (0.2 becomes 1), while the score rounds down (4.9
        // becomes 4).
        UIManager.Instance.UpdatePregameUI(0.2f);
        Assert.Equal("1", Text("_scoreTimerText").text);
        UIManager.Instance.UpdatePregameUI(0f);
        Assert.Equal("0", Text("_scoreTimerText").text);
        UIManager.Instance.UpdateScoreUI(4.9f);
        Assert.Equal("4", Text("_scoreTimerText").text);
    }

    [Fact]
    public void MoveDirectionPacker_RoundTripsAndItsDeltaWritesOnlyAChange()
    {
        Load();
        var packer = new BitPacker();
        foreach (MoveDirection direction in System.Enum.GetValues<MoveDirection>())
        {
            // Each value is read back from the same packer right after it is written, so every
            // value has to round-trip on its own.
            Packer<MoveDirection>.Write(packer, direction);
            Assert.Equal(direction, Packer<MoveDirection>.Read(packer));
        }

        var delta = new BitPacker();
        // An unchanged value writes no bits and reports false, and reading returns the old value.
        Assert.False(DeltaPacker<MoveDirection>.Write(delta, MoveDirection.Up, MoveDirection.Up));
        Assert.Equal(0, delta.length);
        Assert.Equal(MoveDirection.Up, DeltaPacker<MoveDirection>.Read(delta, MoveDirection.Up));
        // A change writes bits and reports true, and reading against the old value recovers the
        // new one.
        Assert.True(DeltaPacker<MoveDirection>.Write(delta, MoveDirection.Up, MoveDirection.Idle));
        Assert.Equal(MoveDirection.Idle, DeltaPacker<MoveDirection>.Read(delta, MoveDirection.Up));
    }
}
