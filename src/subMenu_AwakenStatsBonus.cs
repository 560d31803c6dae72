/*
 * Shows a character's stats next to its awakening bonuses, either at once or animated. SetStats
 * stores the starting and target values. While animating, Update raises each shown value by one
 * per frame until it reaches its target and spawns flash effects at most about every 0.2 seconds.
 * Once every value has arrived, it pops the bonus labels and fills in the bonus text. The label
 * arrays must hold at least four entries, since indexes 0 to 3 are written directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_AwakenStatsBonus : MonoBehaviour
{
	public Text[] m_CharAttributes = new Text[0];
	public Text[] m_AwakenAttributes = new Text[0];

	int[] m_CharAttributesTarget = new int[0];
	int[] m_CharAttributesCurrent = new int[0];
	bool m_Animating = false;
	bool m_StatsPopped = false;
	float m_EffectSpawnTime = 0.0f;
	const float m_EffectSpawnTimeMax = 0.2f;

	Character c;

	public void SetStats( Character c, bool animate )
	{
		this.c = c;

		m_CharAttributesTarget = new int[m_CharAttributes.Length];
		m_CharAttributesCurrent = new int[m_CharAttributes.Length];

		m_CharAttributesCurrent[0] = Mathf.RoundToInt( c.maxHPLevelOnly );
		m_CharAttributesCurrent[2] = Mathf.RoundToInt( c.Defense * 100.0f );
		m_CharAttributesCurrent[3] = Mathf.RoundToInt( c.Speed );

		if ( !animate )
		{
			m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
			m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
			m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
			m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

			m_AwakenAttributes[0].text = "+" + ( c.maxHP - c.maxHPLevelOnly ).ToString();
			m_AwakenAttributes[2].text = "+" + 0;
			m_AwakenAttributes[3].text = "+" + 0;
		}
		else
		{
			m_CharAttributesTarget = new int[ m_CharAttributes.Length ];

			m_CharAttributesTarget[0] = Mathf.RoundToInt( c.maxHP );
			m_CharAttributesTarget[2] = Mathf.RoundToInt( c.Defense * 100.0f );
			m_CharAttributesTarget[3] = Mathf.RoundToInt( c.Speed );

			m_AwakenAttributes[0].text = string.Empty;
			m_AwakenAttributes[1].text = string.Empty;
			m_AwakenAttributes[2].text = string.Empty;
			m_AwakenAttributes[3].text = string.Empty;
		}

		m_StatsPopped = false;
		m_Animating = animate;
	}

	void Update()
	{
		if ( m_Animating )
		{
			// Cleared first and set again only if some value still moved, so the first frame on
			// which nothing increments ends the animation.
			m_Animating = false;

			m_EffectSpawnTime += Time.deltaTime;

			for ( int i = 0; i < m_CharAttributes.Length; i++ )
			{
				if ( m_CharAttributesCurrent[i] < m_CharAttributesTarget[i] )
				{
					m_Animating = true;
					++m_CharAttributesCurrent[i];

					if ( m_EffectSpawnTime > m_EffectSpawnTimeMax )
					{
						VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.magicPurpleFlashSmall, m_CharAttributes[i].rectTransform, Vector3.zero, 5.0f );
					}
				}
			}

			if ( m_EffectSpawnTime > m_EffectSpawnTimeMax )
			{
				m_EffectSpawnTime = 0.0f;
			}

			m_CharAttributes[0].text = m_CharAttributesCurrent[0].ToString();
			m_CharAttributes[1].text = m_CharAttributesCurrent[1].ToString();
			m_CharAttributes[2].text = m_CharAttributesCurrent[2].ToString();
			m_CharAttributes[3].text = m_CharAttributesCurrent[3].ToString();

			if ( !m_Animating && !m_StatsPopped )
			{
				m_StatsPopped = true;

				for ( int i = 0; i < m_AwakenAttributes.Length; i++ )
				{
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.magicPurpleFlashDouble, m_AwakenAttributes[i].rectTransform, new Vector3( 0.0f, 0.45f, 0.0f ), 5.0f );
				}

				m_AwakenAttributes[0].text = "+" + ( c.maxHP - c.maxHPLevelOnly ).ToString();
				m_AwakenAttributes[2].text = "+" + 0;
				m_AwakenAttributes[3].text = "+" + 0;
			}
		}
	}
}
