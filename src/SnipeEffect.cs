/*
 * Deals base damage equal to amount when statAffected is hp, and none otherwise.
 */
using UnityEngine;

public class SnipeEffect : Effect
{
    public SnipeEffect()
    {

    }

    protected override float baseDamage
    {
        get
        {
            if (statAffected == StatType.hp)
            {
                return amount;
            }
            return 0;
        }
    }
}
