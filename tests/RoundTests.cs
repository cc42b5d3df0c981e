/*
 * Plays rounds frame by frame and checks the rules seen in play: the countdown and movement, eggs
 * hatching into children, children stolen or left behind, leaders knocked out, power-ups, the
 * end-of-round results, restarting and the camera. Where a touch is needed, Until moves one object
 * onto another every frame until the game deactivates it. In these checks curHealth rises and
 * falls with the children a leader gains or loses. Engine.errors is read at the end of some tests
 * so that any error raised in play fails them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
    [Fact]
    public void Play_a_round_counts_down_moves_everyone_and_spawns_eggs_and_powers()
    {
        Launch();
        Vector3 enemyStart = Level.parents[1].transform.position;
        float cameraX = Camera.main.transform.position.x;
        StartRound();
        // The stick at 1 0 pushes the player along +x for the rest of the round. The camera and
        // position checks rely on this.
        Do("stick 1 0");
        Wait(1);
        Assert.Contains("TutorialText: Move with the joystick", Screen);
        // Ten seconds into a 120 s round the clock must read 01:50.
        Wait(9);
        string screen = Screen;
        Assert.Contains("Time: 01:50", screen);
        Assert.Contains("Play", screen);
        Assert.DoesNotContain("Menu", screen);
        Assert.NotEqual(enemyStart, Level.parents[1].transform.position);
        Assert.True(Camera.main.transform.position.x > cameraX + 10);
        // After ten seconds, between 30 and 200 eggs and at least one power must have spawned, and
        // some opponent must have grown past one.
        Assert.InRange(EggSpawner.Instance.spawnedEggs.Count, 30, 200);
        Assert.NotEmpty(PowerSpawner.Instance.spawnedPowers);
        Assert.Contains(Level.parents.Skip(1), p => p.curHealth > 1);
        // Each leader must appear on a leaderboard line with its name, its x and z to two decimals
        // in invariant culture, and its health.
        foreach (ParentController p in Level.parents)
            Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "leader: {0} ({1:F2}, {2:F2}) {3}\n", p.nameAndIcon.name, p.transform.position.x, p.transform.position.z, p.curHealth), screen);
        // Sorting by rank must give non-increasing health, so rank follows party size.
        var rows = Level.parents.OrderBy(p => p.rank).ToArray();
        for (int i = 1; i < rows.Length; i++) Assert.True(rows[i - 1].curHealth >= rows[i].curHealth);
        Wait(5);
        // Five more seconds of pushing along x must leave the player between 40 and 44, so it is
        // held short of x = 44 instead of moving on.
        Assert.InRange(Player.transform.position.x, 40f, 44f);
        Assert.Equal(0, Engine.errors);
    }

    [Fact]
    public void An_egg_touched_hatches_a_child_and_a_golden_egg_ten()
    {
        Launch();
        StartRound();
        Wait(1);
        // A plain egg is chosen because a golden one counts ten. It is held on the player every
        // frame until the game deactivates it.
        Egg egg = EggSpawner.Instance.spawnedEggs.First(e => !e.isGoldenEgg);
        int health = Player.curHealth;
        Assert.True(Until(() => !egg.gameObject.activeSelf, () => egg.transform.position = Player.transform.position));
        Assert.Equal(health + 1, Player.curHealth);
        // A +1 marker from its pool must be showing.
        Assert.Contains(Level.plusOnePooler.pooledObjects, o => o.activeSelf);

        // A golden egg is taken from its own pool and added to the spawner's list by hand, so the
        // game handles it like a spawned egg.
        GameObject golden = EggSpawner.Instance.eggGolderPooler.GetActivePooledObject();
        EggSpawner.Instance.spawnedEggs.Add(golden.GetComponent<Egg>());
        health = Player.curHealth;
        Assert.True(Until(() => !golden.activeSelf, () => golden.transform.position = Player.transform.position));
        // The gain of ten is read after a further 0.1 s of frames.
        Wait(0.1f);
        Assert.Equal(health + 10, Player.curHealth);
        Assert.Contains(Level.plusTenPooler.pooledObjects, o => o.activeSelf);
    }

    [Fact]
    public void A_bigger_party_steals_a_child_and_a_child_left_behind_becomes_an_egg()
    {
        Launch();
        // The extra-babies ad gives the player children to lose. The opponent then gets twenty, so
        // its party is the bigger one.
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(1);
        ParentController enemy = Level.parents[1];
        StartRound();
        enemy.SpawnChildren(20);
        Wait(1);
        int playerBefore = Player.curHealth, enemyBefore = enemy.curHealth;
        ChildController child = Player.childrenList[0];
        // Holding one of the player's children on the bigger opponent moves it across: the player
        // loses one and the opponent gains one.
        Assert.True(Until(() => !child.gameObject.activeSelf, () => child.transform.position = enemy.transform.position));
        Assert.Equal(playerBefore - 1, Player.curHealth);
        Assert.Equal(enemyBefore + 1, enemy.curHealth);

        // With the player moving, a child kept 30 units behind and stopped every frame drops out
        // of the party. The player loses a second child and the egg count grows.
        Do("stick 1 0");
        ChildController straggler = Player.childrenList[0];
        int eggs = EggSpawner.Instance.spawnedEggs.Count;
        Assert.True(Until(() => !straggler.gameObject.activeSelf, () =>
        {
            straggler.transform.position = Player.transform.position + new Vector3(0, 0, -30);
            straggler.rigidBody.velocity = Vector3.zero;
        }, 6f));
        Assert.Equal(playerBefore - 2, Player.curHealth);
        Assert.True(EggSpawner.Instance.spawnedEggs.Count > eggs);
    }

    [Fact]
    public void A_leader_with_no_children_that_touches_a_bigger_one_is_out()
    {
        Launch();
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(1);
        StartRound();
        Wait(1);
        // The victim is an opponent still at health 1, a leader with no children. Touching the
        // player's bigger party knocks it out, giving the player ten health and 10 coconuts.
        ParentController victim = Level.parents.First(p => !p.isPlayer && p.curHealth == 1);
        int health = Player.curHealth;
        Assert.True(Until(() => !victim.gameObject.activeSelf, () => victim.transform.position = Player.transform.position));
        Wait(0.5f);
        Assert.Equal(0, victim.curHealth);
        Assert.Equal(health + 10, Player.curHealth);
        Assert.Contains("Killed: " + victim.nameAndIcon.name, Screen);
        Assert.Equal(10, Level.curShells);
        // A leader that is out leaves the live leaderboard lines and shows a death effect from its
        // pool.
        Assert.DoesNotContain("leader: " + victim.nameAndIcon.name + " (", Screen);
        Assert.Contains(Level.parentDeathPSPooler.pooledObjects, o => o.activeSelf);

        // Next the player is the one knocked out. An active opponent gets thirty children, all the
        // player's children are dropped, and the player is moved onto it until deactivated, which
        // must bring the defeat screen.
        ParentController killer = Level.parents.First(p => !p.isPlayer && p.gameObject.activeSelf);
        Wait(1);
        killer.SpawnChildren(30);
        while (Player.childrenList.Count > 0) Player.ConvertChildToNeutral(Player.childrenList[0]);
        Assert.True(Until(() => !Player.gameObject.activeSelf, () => Player.transform.position = killer.transform.position));
        Assert.Equal(GameStates.DEFEAT_SCREEN, State);
        Assert.Contains("KilledBy: " + killer.nameAndIcon.name, Screen);
        // Within a second of the ranking list's last update: last among those still in, ahead of those out.
        int rank = Level.parents.Count(p => p.survivalTime == -1) + 1;
        // For example, if three leaders still have survival time -1, the player is 4th. It is paid
        // finalRewardsBasedOnRank[3] on top of the 10 coconuts from the earlier kill.
        int reward = Level.finalRewardsBasedOnRank[rank - 1];
        Assert.Contains("Rank: " + rank + "\n", Screen);
        Assert.Contains("Reward: " + reward.ToString("00"), Screen);
        Assert.Equal(10 + reward, Level.curShells);
        // After the defeat the camera follows the killer.
        Assert.Same(killer.transform, CameraFollow.Instance.target);
    }

    [Fact]
    public void Powers_picked_up_or_used_run_a_timed_bar_and_end()
    {
        // 200 coconuts buy one speed pack and one shield pack, five of each.
        Launch(false, ("shells", 200));
        Do("tap UiManager.BuySpeed");
        Do("tap UiManager.BuyShield");
        StartRound();
        Wait(0.5f);
        // The first spawned power may be either kind. The flag for its kind must be on after
        // pickup, and both flags must be off six seconds later.
        GameObject power = PowerSpawner.Instance.spawnedPowers[0];
        bool shield = power.GetComponent<Power>().isShield;
        Assert.True(Until(() => !power.activeSelf, () => power.transform.position = Player.transform.position));
        Assert.True(shield ? Player.isShieldOn : Player.isOnTurbo);
        Wait(6);
        Assert.False(Player.isShieldOn || Player.isOnTurbo);

        // Used from the stock, speed raises movement speed by a factor of 1.5 and the shield turns
        // on. Each use takes one from its five.
        float speed = PlayerMovement.Instance.movementSpeed;
        Do("tap UiManager.UseSpeed");
        Do("tap UiManager.UseShield");
        Assert.Equal(speed * 1.5f, PlayerMovement.Instance.movementSpeed, 3);
        Assert.True(Player.isShieldOn);
        Assert.Contains("SpeedCount: 4", Screen);
        Assert.Contains("ShieldCount: 4", Screen);
        Wait(2.5f);
        Assert.Contains("SpeedTimer", Screen);
        // At 2.5 s the speed bar is between 0.4 and 0.6 full, so the boost lasts about five
        // seconds. By 5.5 s speed is back to the base value and the shield is off.
        Assert.InRange(UiManager.Instance.nitrogenDurationImage.fillAmount, 0.4f, 0.6f);
        Wait(3);
        Assert.Equal(speed, PlayerMovement.Instance.movementSpeed, 3);
        Assert.DoesNotContain("SpeedTimer", Screen);
        Assert.False(Player.isShieldOn);
    }

    [Fact]
    public void A_round_ends_with_final_rankings_rewards_stats_and_a_reported_score()
    {
        Launch();
        Do("tap UiManager.OnNameInputDeselect Ann");
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(1);
        StartRound();
        // 120.95 s runs the 120 s round into its last frame.
        Wait(120.95f);
        // In the round's last frame the player's children drop back as eggs, which asks for no ranking.
        while (Player.childrenList.Count > 0) Player.ConvertChildToNeutral(Player.childrenList[0]);
        // Four more seconds bring up the result screen.
        Wait(4);
        Assert.Equal(GameStates.RESULT_SCREEN, State);
        string screen = Screen;
        Assert.Equal(8, Level.parents.Length);
        // All eight leaders get a final ranking row, and the top row shows the gold icon.
        Assert.Equal(8, screen.Split('\n').Count(l => l.Trim().StartsWith("FinalRankingRow: [")));
        Assert.Contains("RankIcon: [Gold]", screen);
        var everyone = Level.parents.Select(p => p.transform.position).Concat(EggSpawner.Instance.spawnedEggs.Select(e => e.transform.position));
        // Every leader and egg must lie within 44 units of the centre on both x and z.
        Assert.All(everyone, v => Assert.True(System.Math.Max(System.Math.Abs(v.x), System.Math.Abs(v.z)) < 44f));
        // With its party emptied at the end, the player places 4th for 30 coconuts. The reward on
        // its row must equal the coconuts held, which started at 0.
        Assert.Contains("Rank: 4th", screen);
        Assert.Contains("Reward: 30", screen);
        FinalRankingInfo row = UiManager.Instance.finalRankingParent.GetComponentsInChildren<FinalRankingInfo>(false).Single(r => r.nameText.text == "Ann");
        int reward = int.Parse(row.shellRewardText.text);
        Assert.Equal(reward, Level.curShells);
        Assert.Equal(1, Level.gamesPlayed);
        // The score sent to the leaderboard is the player's final health. The game count and the
        // coconuts are saved.
        Assert.Contains("[leaderboard] reported " + Player.curHealth, Printed);
        Assert.Contains("\"gamesPlayed\":1", SavedPrefs);
        Assert.Contains("\"shells\":" + reward, SavedPrefs);
    }

    [Fact]
    public void Restart_loads_a_fresh_main_scene_and_keeps_the_progress()
    {
        // Restart builds a new LevelManager from a freshly loaded Main scene. The coconuts held
        // after the two-second round carry over, and the starter-pack round counter reads 1.
        Launch(false, ("shells", 40));
        LevelManager first = Level;
        StartRound(2);
        Wait(4);
        int coconuts = Level.curShells;
        Do("tap UiManager.RestartGame");
        Wait(4);
        Assert.NotSame(first, Level);
        Assert.Equal(2, Printed.Split("[scene] Main").Length - 1);
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Assert.Equal(coconuts, Level.curShells);
        Assert.Equal(1, BackendVariables.Instance.starterPackRoundValue);
        Assert.Contains("Coconuts: " + coconuts, Screen);
    }

    [Fact]
    public void Camera_follows_rises_with_the_party_and_sees_through_obstacles()
    {
        Launch();
        // The camera offset is measured before the ad adds children. After it, the offset must be
        // higher in y.
        Vector3 offset = Camera.main.transform.position - Player.transform.position;
        Do("tap AdsManager.ShowRewardedAdForExtraBabies");
        Wait(4);
        Assert.True(CameraFollow.Instance.offset.y > offset.y);
        StartRound();
        Do("stick 0 1");
        Wait(2);
        // While the player moves along z, the camera's x stays at the player's x plus the offset's
        // x, to two decimal places.
        Assert.Equal(Player.transform.position.x + CameraFollow.Instance.offset.x, Camera.main.transform.position.x, 2);

        MeshRenderer rock = Engine.objects.First(o => o.name == "Rock 1").GetComponent<MeshRenderer>();
        Material material = rock.sharedMaterial;
        // A rock held 7 up and 5 behind the player must switch to the hider's transparent
        // material. Moved far away, it must get its own material back.
        Assert.True(Until(() => rock.sharedMaterial != material, () => rock.transform.position = Player.transform.position + new Vector3(0, 7, -5)));
        Assert.Same(Camera.main.GetComponent<CameraObstacleHider>().transparentMat, rock.sharedMaterial);
        rock.transform.position = new Vector3(100, 0, 100);
        Wait(0.5f);
        Assert.Same(material, rock.sharedMaterial);

        // An unseen wall: a collider on the obstacle layer with no renderer and no parent.
        GameObject wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Obstacles") };
        wall.AddComponent<SphereCollider>().radius = 2f;
        wall.transform.position = Player.transform.position + new Vector3(0, 7, -5);
        // Half a second with the bare wall in that spot must raise no engine errors.
        Wait(0.5f);
        Assert.Equal(0, Engine.errors);
    }
}
