using System.Collections;
using UnityEngine;

/// <summary>
/// The lightsaber's attack in battle: a line from the player to every enemy, each struck for the
/// lightsaber's damage plus 29 against the mechanical maid (as its description says).
/// </summary>
public class WeaponEffectManager : MonoBehaviour
{
    public float lineDisplayTime = 0.2f;
    private const string Weapon = "量子光剑";
    private const int MechanicalBonus = 29;

    public void AutoQuantumAttack(Vector3 origin, LineRenderer line)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("enemy");
        WeaponDamageManager weaponDamage = FindObjectOfType<WeaponDamageManager>();
        int damage = weaponDamage != null ? weaponDamage.GetWeaponDamage(Weapon) : 1;

        if (line != null)
        {
            line.positionCount = enemies.Length + 1;
            line.SetPosition(0, origin);
        }
        for (int i = 0; i < enemies.Length; i++)
        {
            if (line != null) line.SetPosition(i + 1, enemies[i].transform.position);
            HealthManager health = enemies[i].GetComponentInParent<HealthManager>();
            if (health == null) continue;
            // BattleManager's sword line treats the same maid as the one that takes more damage.
            bool mechanical = health.gameObject.name.Contains("001 maid 1 Character");
            health.TakeDamage(mechanical ? damage + MechanicalBonus : damage);
        }
        if (line != null) StartCoroutine(ShowLine(line));
    }

    private IEnumerator ShowLine(LineRenderer line)
    {
        line.enabled = true;
        yield return new WaitForSeconds(lineDisplayTime);
        line.enabled = false;
    }
}
