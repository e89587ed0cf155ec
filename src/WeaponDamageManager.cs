using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The damage of each weapon, looked up by the name of the weapon's sprite (the item key that
/// battledect equips). The item descriptions give the base values: shovel 5, lightsaber 1, knife 10.
/// </summary>
public class WeaponDamageManager : MonoBehaviour
{
    private readonly Dictionary<string, int> baseDamage = new Dictionary<string, int>
    {
        { "小铲子", 5 },
        { "量子光剑", 1 },
        { "水果刀", 10 }
    };

    private int bonusDamage;

    // An unknown weapon deals no damage.
    public int GetWeaponDamage(string weaponName)
    {
        if (weaponName == null || !baseDamage.TryGetValue(weaponName, out int damage)) return 0;
        return damage + bonusDamage;
    }

    // Raised at low health (HealthManager) and by the chaos potion (battledect), for every weapon.
    public void IncreaseWeaponDamage(int amount)
    {
        bonusDamage += amount;
    }
}
