using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls a battle enemy (boss). Same state-machine structure as the player:
/// one state GameObject active at a time, detect completion by polling a child
/// named "END".
///
/// FIGHT FLOW:
///   IDLE wait before each attack in a row (2-3 attacks at full health)
///     -> player punches during IDLE -> enemy dodges, then attacks
///   Each attack is picked at random (pre-punch + punch), with random waits
///   between the attacks of a row
///   TIRED (2-3s) -> if hit during tired -> GOT ATTACKED, then back to IDLE
///
/// AGGRESSION SCALING
/// As the enemy's health drops, the fight gets more aggressive:
///   - Waits between attacks and the tired time get shorter (up to maxSpeedMultiplier faster)
///   - More attacks per row (up to maxExtraAttacksInRow extra)
///   - Chance of chaining an extra "combo" punch right after an attack
///     (climbs from baseComboChance at full HP up to maxComboChance at 0% HP)
///
/// Attack hit resolution: when ATTACKED fires, we check whether the player
/// dodged. If the player isn't in one of the attack's "validDodges" states,
/// the player takes damage.
/// </summary>
public class BattleEnemyController : MonoBehaviour
{
    public enum EnemyState { Idle, Dodge, PrePunch, Punch, Tired, GotAttacked, Dead }
    public EnemyState CurrentState { get; private set; }

    // ----------- ATTACKS -----------
    [System.Serializable]
    public class AttackData
    {
        public GameObject prePunchObj;
        public GameObject punchObj;
        public string attackName = "Attack";
        public int damage = 10;
        [Tooltip("Player states that AVOID this attack. If the player isn't in one of these when ATTACKED fires, they get hit.")]
        public List<BattlePlayerController.PlayerActionState> validDodges =
            new List<BattlePlayerController.PlayerActionState>();
    }

    [Header("Attack Set")]
    public List<AttackData> attacks = new List<AttackData>();

    // ----------- TIMING (base values before aggression scaling) -----------
    [Header("Attack Row Timing (at full health)")]
    public int minAttacksInRow = 2;
    public int maxAttacksInRow = 3;
    public float idleDuration = 1f;                 // wait before the first attack in a row
    public float minWaitBetweenAttacks = 2f;        // between 1st & 2nd, 2nd & 3rd attack in a row (random)
    public float maxWaitBetweenAttacks = 3f;
    public float minTiredDuration = 2f;
    public float maxTiredDuration = 3f;

    // ----------- AGGRESSION SCALING -----------
    [Header("Aggression Scaling (health -> difficulty)")]
    [Tooltip("At 0% health, all wait times are divided by this. Keep modest for balance — 1.5-2 is a solid spike without being unfair.")]
    public float maxSpeedMultiplier = 1.8f;

    [Tooltip("Chance to chain an extra combo punch right after a normal one, at full health.")]
    [Range(0f, 1f)]
    public float baseComboChance = 0.1f;

    [Tooltip("Chance to chain an extra combo punch, at 0% health.")]
    [Range(0f, 1f)]
    public float maxComboChance = 0.5f;

    [Tooltip("Max extra punches that can chain onto one attack. Keep this reasonable so combos stay readable and fair.")]
    public int maxComboLength = 3;

    [Tooltip("Brief pause between combo punches — still fully dodgeable/punchable by the player.")]
    public float comboGapDuration = 0.15f;

    [Tooltip("Extra attacks added to the row (on top of min/max attacksInRow) at max aggression — makes him stay 'on' longer before resting as the fight gets harder.")]
    public int maxExtraAttacksInRow = 2;

    // ----------- STATE OBJECTS -----------
    [Header("Core State GameObjects")]
    public GameObject idleObj;
    public GameObject dodgeObj;
    public GameObject tiredObj;
    public GameObject gotAttackedObj;
    public GameObject deathObj;

    // ----------- HEALTH -----------
    [Header("Health")]
    public int maxHealth = 100;
    public int currentHealth;

    [Header("Player Punch Damage vs This Enemy")]
    public int playerPunchDamage = 10;
    public Slider healthBar;            // optional UI health bar

    // ----------- REFERENCES -----------
    [Header("References")]
    public BattlePlayerController player;

    // ----------- INTERNAL -----------
    private GameObject activeStateObj;
    private bool dead;
    private bool canBeHit;              // only true during TIRED
    private bool tiredHitRegistered;    // set if player punches while enemy is tired
    private bool playerPunchedDuringIdle; // set by OnPlayerPunch while enemy is idle; cleared before each idle wait

    void Start()
    {
        currentHealth = maxHealth;
        UpdateHealthUI();
        ActivateState(idleObj);
        StartCoroutine(MainLoop());
    }

    /// <summary>
    /// Aggression curve used by both timing and combo chance.
    /// 0 at full health, 1 at 0% health. EaseIn (t^2) keeps it manageable.
    /// </summary>
    float GetAggressionT()
    {
        // Health is scaled to a percent and back, so the curve is (1 - health/max)^2. At 50/100 HP
        // this gives 0.25; at 0 HP it gives 1. The clamp keeps health above max at 0 and health
        // below 0 at 1.
        float healthPercent = (float)currentHealth / maxHealth * 100f;
        float linear = 1f - Mathf.Clamp01(healthPercent / 100f);
        return linear * linear;
    }

    float GetSpeedMultiplier()
    {
        // With the default 1.8, waits divide by 1.0 at full health, 1.2 at half health (0.25
        // aggression) and 1.8 at 0 HP.
        return Mathf.Lerp(1f, maxSpeedMultiplier, GetAggressionT());
    }

    float GetComboChance()
    {
        // Defaults go from 0.1 at full health to 0.2 at half health (0.1 + 0.25 * 0.4) and 0.5 at
        // 0 HP.
        return Mathf.Lerp(baseComboChance, maxComboChance, GetAggressionT());
    }

    IEnumerator MainLoop()
    {
        while (!dead)
        {
            // ---------- ROW OF ATTACKS ----------
            // Aggression adds extra attacks to the row, so getting him
            // low makes him stay "on" longer before needing to rest.
            int totalAttacks = Random.Range(minAttacksInRow, maxAttacksInRow + 1)
                + Mathf.RoundToInt(Mathf.Lerp(0f, maxExtraAttacksInRow, GetAggressionT()));

            for (int i = 0; i < totalAttacks; i++)
            {
                if (dead) yield break;

                float mult = GetSpeedMultiplier();

                // Only the first attack of a row waits idleDuration. Later attacks wait a random
                // time between the min and max waits. Both are divided by the speed multiplier,
                // which is recomputed each attack so damage taken mid-row speeds up the rest of
                // it.
                float wait = (i == 0)
                    ? idleDuration / mult
                    : Random.Range(minWaitBetweenAttacks, maxWaitBetweenAttacks) / mult;

                // The flag is cleared before the wait so a punch from an earlier phase can't end
                // this wait at once.
                playerPunchedDuringIdle = false;
                CurrentState = EnemyState.Idle;
                ActivateState(idleObj);
                // WaitInterruptible checks the condition before it adds time. A punch landing on
                // the same frame ends the wait without waiting a further frame.
                yield return StartCoroutine(WaitInterruptible(wait, () => playerPunchedDuringIdle));

                if (playerPunchedDuringIdle)
                {
                    CurrentState = EnemyState.Dodge;
                    ActivateState(dodgeObj);
                    yield return StartCoroutine(WaitForEnd(dodgeObj));
                }

                // The row goes on after the dodge: a punch during idle delays the attack but never
                // cancels it.
                yield return StartCoroutine(PerformAttackWithPossibleCombos());

                if (!dead)
                {
                    CurrentState = EnemyState.Idle;
                    ActivateState(idleObj);
                }
            }

            if (dead) yield break;

            // ---------- TIRED ----------
            CurrentState = EnemyState.Tired;
            // canBeHit is only true inside this window. OnPlayerPunch clears it on the first hit,
            // so at most one hit counts per tired phase.
            canBeHit = true;
            tiredHitRegistered = false;
            ActivateState(tiredObj);
            float tiredWait = Random.Range(minTiredDuration, maxTiredDuration) / GetSpeedMultiplier();
            // A hit ends the tired phase early. Otherwise it runs the full scaled time and the row
            // restarts with no GotAttacked reaction.
            yield return StartCoroutine(WaitInterruptible(tiredWait, () => tiredHitRegistered));
            canBeHit = false;

            if (tiredHitRegistered && !dead)
            {
                CurrentState = EnemyState.GotAttacked;
                ActivateState(gotAttackedObj);
                yield return StartCoroutine(WaitForEnd(gotAttackedObj));
            }

            if (!dead)
            {
                CurrentState = EnemyState.Idle;
                ActivateState(idleObj);
            }
        }
    }

    /// <summary>
    /// Runs one randomly-chosen attack, then checks (based on aggression)
    /// whether to chain another one immediately. Capped at maxComboLength so
    /// combos stay fun/dodgeable rather than an unfair wall.
    /// </summary>
    IEnumerator PerformAttackWithPossibleCombos()
    {
        // An empty attack list skips both the attack and the combos. The row still counts its
        // turns as idle waits only.
        if (attacks == null || attacks.Count == 0) yield break;

        AttackData attack = attacks[Random.Range(0, attacks.Count)];
        yield return StartCoroutine(PerformAttack(attack));
        if (dead) yield break;

        // Idle is set before the combo roll so a player punch during the combo gap is taken as an
        // idle punch and triggers a dodge.
        ActivateState(idleObj);
        CurrentState = EnemyState.Idle;
        int comboCount = 0;

        // The chance is rolled again before each link, at the current aggression. Combos stop at
        // the first failed roll or after maxComboLength extra punches. With 0.5 chance, two extra
        // punches happen 25% of the time.
        while (comboCount < maxComboLength && Random.value < GetComboChance())
        {
            comboCount++;
            float mult = GetSpeedMultiplier();

            playerPunchedDuringIdle = false;
            yield return StartCoroutine(WaitInterruptible(comboGapDuration / mult, () => playerPunchedDuringIdle));
            if (dead) yield break;

            if (playerPunchedDuringIdle)
            {
                CurrentState = EnemyState.Dodge;
                ActivateState(dodgeObj);
                yield return StartCoroutine(WaitForEnd(dodgeObj));
            }

            AttackData comboAttack = attacks[Random.Range(0, attacks.Count)];
            yield return StartCoroutine(PerformAttack(comboAttack));
            if (dead) yield break;

            ActivateState(idleObj);
            CurrentState = EnemyState.Idle;
        }
    }

    /// <summary>
    /// Plays one attack: pre-punch -> punch. The hit is resolved once, on the
    /// frame the punch's ATTACKED marker becomes active; the attack ends when
    /// its END marker becomes active.
    /// </summary>
    IEnumerator PerformAttack(AttackData atk)
    {
        if (atk == null) yield break;

        CurrentState = EnemyState.PrePunch;
        ActivateState(atk.prePunchObj);
        yield return StartCoroutine(WaitForEnd(atk.prePunchObj));
        if (dead) yield break;

        CurrentState = EnemyState.Punch;
        ActivateState(atk.punchObj);

        // The markers are looked up on the punch object itself, not through WaitForEnd. Without
        // END the loop below never exits, so every punch object needs an END child.
        Transform endMarker = atk.punchObj != null ? atk.punchObj.transform.Find("END") : null;
        Transform attackedMarker = atk.punchObj != null ? atk.punchObj.transform.Find("ATTACKED") : null;

        // Both markers are reset first, so a marker left active from a previous use can't end this
        // attack or resolve it at once.
        if (endMarker != null) endMarker.gameObject.SetActive(false);
        if (attackedMarker != null) attackedMarker.gameObject.SetActive(false);

        bool resolved = false;

        // The hit is checked every frame until END. The resolved flag keeps ATTACKED from dealing
        // damage twice if it stays active for several frames.
        while (endMarker == null || !endMarker.gameObject.activeSelf)
        {
            if (!resolved && attackedMarker != null && attackedMarker.gameObject.activeSelf)
            {
                resolved = true;
                ResolveAttackHit(atk);
            }
            yield return new WaitForEndOfFrame();
        }

        if (endMarker != null) endMarker.gameObject.SetActive(false);
        if (attackedMarker != null) attackedMarker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by PerformAttack when ATTACKED fires.
    /// Checks whether the player is currently in a valid dodge state listed
    /// on this attack; if not, deal damage.
    /// </summary>
    void ResolveAttackHit(AttackData atk)
    {
        if (player == null) return;
        // The check uses the player's state at the moment ATTACKED appears. Idle and Punching only
        // avoid the hit if they are listed.
        bool didDodge = atk.validDodges.Contains(player.CurrentState);
        if (!didDodge)
        {
            player.TakeDamage(atk.damage);
        }
    }

    /// <summary>
    /// Public hook — call this whenever the player pushes a punch at the enemy.
    /// </summary>
    public void OnPlayerPunch()
    {
        if (dead) return;

        // Idle punches never damage the enemy; they only set the dodge flag that MainLoop and the
        // combo gap poll.
        if (CurrentState == EnemyState.Idle)
        {
            // Mark that the player punched during idle — the idle wait ends
            // and the enemy dodges before its next attack.
            playerPunchedDuringIdle = true;
            return;
        }
        if (CurrentState == EnemyState.Tired && canBeHit)
        {
            canBeHit = false;
            tiredHitRegistered = true;
            EnemyTakeDamage(playerPunchDamage);
        }
    }

    void EnemyTakeDamage(int amount)
    {
        // Health never goes below 0. Only the first drop to 0 runs the death branch, because the
        // dead flag is checked.
        currentHealth = Mathf.Max(0, currentHealth - amount);
        UpdateHealthUI();

        if (currentHealth <= 0 && !dead)
        {
            dead = true;
            // Stopping all coroutines halts MainLoop and any attack in progress, so no further
            // hits resolve after death.
            StopAllCoroutines();
            CurrentState = EnemyState.Dead;
            ActivateState(deathObj);
        }
    }

    void UpdateHealthUI()
    {
        if (healthBar != null) healthBar.value = (float)currentHealth / maxHealth;
    }

    void ActivateState(GameObject obj)
    {
        if (activeStateObj != null) activeStateObj.SetActive(false);
        activeStateObj = obj;
        if (obj != null) obj.SetActive(true);
    }

    IEnumerator WaitForEnd(GameObject stateObj)
    {
        if (stateObj == null) yield break;
        Transform end = stateObj.transform.Find("END");
        if (end == null) yield break;

        // END is reset before waiting so an END left active from the last run of this state can't
        // end it early. It is reset again after so the next run starts clear.
        end.gameObject.SetActive(false);
        while (!end.gameObject.activeSelf) yield return new WaitForEndOfFrame();
        end.gameObject.SetActive(false);
    }

    IEnumerator WaitInterruptible(float duration, System.Func<bool> interruptCondition)
    {
        float t = 0;
        while (t < duration)
        {
            if (interruptCondition()) yield break;
            // Time.deltaTime is scaled time, so this wait stretches with Time.timeScale and
            // freezes when it is 0.
            t += Time.deltaTime;
            yield return null;
        }
    }
}
