/*
 * Lets an enemy's collider deal damage on contact even when it is not attacking. The enemy's first
 * combo and the attacking flag are set just for the base trigger check, and both values are
 * restored afterwards.
 */
using UnityEngine;

internal class EnemyStaticDamager : Damager {
    private Enemy enemy;
    private Combo combo;

	protected override void Start() {
        base.Start();
        enemy = (Enemy) entity;
        // The enemy's GetCombos must return at least one combo; a null array would throw here.
        combo = enemy.GetCombos()[0];
	}

    protected override bool OnTriggerEnter(Collider other) {
        Combo activeCombo = enemy.CurrentCombo;
        bool isAttacking = enemy.Attacking;
        // The base check sees an attacking enemy with this combo; the original values are put back
        // right after.
        enemy.Attacking = true;
        enemy.CurrentCombo = combo;
        
        bool damage = base.OnTriggerEnter(other);

        enemy.CurrentCombo = activeCombo;
        enemy.Attacking = isAttacking;

        return damage;
    }
}
