/*
 * Shows the possible contents of the gauntlet chest for a PvP league, and lets the player step to
 * neighbouring leagues. Open takes the current brawl from the BrawlManager cache, or fetches it
 * with Setup as the callback, and starts at the brawl's tier. For the chosen league, the first
 * chest's item is flattened into chance entries and merged per category and rarity into RewardNode
 * records. The records are sorted by chance rating, category and rarity, then written into a fixed
 * array of slot widgets. The lower row is shown only when more than half the slots are used.
 */
using UnityEngine;
using UnityEngine.UI;

public class submenu_GauntletInfo : SubMenu, IGameMenu
{
	public Text m_ResetTimerText;
	[SerializeField] private listItem_LeagueHeader m_LeagueHeader;
	[SerializeField] private SpriteSwapper m_LeagueChest;
	[SerializeField] private GameObject m_GauntletRewardsLowerRow;
	[SerializeField] private listItem_GauntletRewardInfo[] m_GauntletRewards = new listItem_GauntletRewardInfo[0];
	[SerializeField] private Button m_LeftButton;
	[SerializeField] private Button m_RightButton;

	/// <summary>
	/// -1 means not yet computed; GetCategoryCount caches its result here.
	/// </summary>
	private int m_CategoryCount = -1;
	/// <summary>
	/// Stays -1 until the first league is displayed; the arrow buttons step from this value.
	/// </summary>
	private int m_CurrentLeague = -1;

	private static readonly string LOW_HIGH_CHANCE_CUTOFF_PROPERTY = "pvp chest preview low threshold";

	/// <summary>
	/// One merged chest entry for a single category and rarity pair, with summed chance and the
	/// widest quantity range.
	/// </summary>
	private class RewardNode : System.IComparable<RewardNode>
	{
		public ItemCategory m_Category;
		public int m_Rarity = -1;
		public float m_Chance = 0;
		public int m_ChanceRating = 0;
		/// <summary>
		/// Starts at int.MaxValue so the first Mathf.Min takes the item's own minimum.
		/// </summary>
		public int m_MinQuantity = int.MaxValue;
		public int m_MaxQuantity = 0;

		public System.Collections.Generic.List<GSItem> m_Items = new System.Collections.Generic.List<GSItem>();

		public int CompareTo( RewardNode other )
		{
			// A null other compares as greater, placing this node first.
			if( other == null )
				return -1;

			int result = 0;

			// Operands are reversed so higher ratings sort first; category and rarity then sort
			// ascending.
			if( m_ChanceRating != other.m_ChanceRating )
				result = other.m_ChanceRating.CompareTo( m_ChanceRating );
			else if( m_Category != other.m_Category )
				result = m_Category.CompareTo( other.m_Category );
			else if( m_Rarity != other.m_Rarity )
				result = m_Rarity.CompareTo( other.m_Rarity );

			return result;
		}
	}

	public void Open()
	{
		if( Singleton<BrawlManager>.Instance.GetBrawlCache() == null )
			Singleton<BrawlManager>.Instance.GetBrawl( Setup );
		else
			Setup( Singleton<BrawlManager>.Instance.GetBrawlCache() );
	}

	/// <summary>
	/// The arrow is visible only when the neighbouring tier exists, per DisplayInfoForLeague.
	/// </summary>
	public void ButtonLeft()
	{
		DisplayInfoForLeague( m_CurrentLeague - 1 );
	}

	public void ButtonRight()
	{
		DisplayInfoForLeague( m_CurrentLeague + 1 );
	}

	public void ButtonClose()
	{
		ZoopAnimation.StartZoop( gameObject, false );
	}

	/// <summary>
	/// Returns the largest ItemCategory value plus one, so any category cast to int is a valid row
	/// index. Values 0, 1 and 5 give 6.
	/// </summary>
	private int GetCategoryCount()
	{
		if( m_CategoryCount < 0 )
		{
			ItemCategory[] categories = (ItemCategory[])System.Enum.GetValues( typeof( ItemCategory ) );

			for( int i = 0; i < categories.Length; ++i )
				m_CategoryCount = Mathf.Max( (int)categories[i] + 1, m_CategoryCount );
		}

		return m_CategoryCount;
	}

	private void Setup( Brawl currentBrawl )
	{
		if( currentBrawl == null )
			return;

		DisplayInfoForLeague( currentBrawl.tier );
	}

	private void DisplayInfoForLeague( int league )
	{
		m_CurrentLeague = league;
		// Each arrow is shown only if DB.PvpDB has a tier on that side.
		m_LeftButton.gameObject.SetActive( DB.PvpDB.GetPVPTier( m_CurrentLeague - 1 ) != null );
		m_RightButton.gameObject.SetActive( DB.PvpDB.GetPVPTier( m_CurrentLeague + 1 ) != null );

		System.Collections.Generic.List<GSPVPKillsReward> rewards = GSPVPKillsReward.ChestsByLeague( league );
		// With no rewards the method returns before the open animation, so an inactive menu stays
		// closed.
		if( rewards.Count <= 0 )
		{
			Debug.LogError( "submenu_GauntletInfo.DisplayInfo: Cannot find rewards for league \"" + league + "\"." );
			return;
		}

		// The open animation runs only when the menu is not already active.
		if( !gameObject.activeSelf )
			ZoopAnimation.StartZoop( gameObject, true );

		m_LeagueHeader.Setup( league );
		m_LeagueChest.SetSprite( DB.PvpDB.GetLeagueChest( league ) );

		System.Collections.Generic.List<RewardNode> nodes = GenerateRewardList( rewards );
		// Starts at the node count, including nodes beyond the slot count, and drops one for each
		// unsupported category.
		int counter = nodes.Count;

		for( int i = 0; i < m_GauntletRewards.Length; ++i )
		{
			if( i >= nodes.Count )
			{
				m_GauntletRewards[i].gameObject.SetActive( false );
				continue;
			}

			if( nodes[i].m_Category == ItemCategory.GiveCurrency ||
				nodes[i].m_Category == ItemCategory.Xp )
			{
				// Currency and XP slots are built from the node's first item plus the merged
				// quantity range.
				m_GauntletRewards[i].Initialize( nodes[i].m_Items[0],
					nodes[i].m_MinQuantity, nodes[i].m_MaxQuantity, nodes[i].m_ChanceRating );
			}
			else if( nodes[i].m_Category == ItemCategory.UnitPiece ||
				     nodes[i].m_Category == ItemCategory.awakeGem ||
				     nodes[i].m_Category == ItemCategory.GuildGift)
			{
				m_GauntletRewards[i].Initialize( nodes[i].m_Category, nodes[i].m_Rarity,
					nodes[i].m_MinQuantity, nodes[i].m_MaxQuantity, nodes[i].m_ChanceRating );
			}
			else
			{
				Debug.LogError( "submenu_GauntletInfo.DisplayInfoForLeague: Category " + nodes[i].m_Category + " is not supported." );
				--counter;
			}
		}

		// Integer division: with 8 slots, a counter of 5 exceeds 4 and shows the lower row.
		m_GauntletRewardsLowerRow.SetActive( counter > m_GauntletRewards.Length / 2 );
	}

	private System.Collections.Generic.List<RewardNode> GenerateRewardList( System.Collections.Generic.List<GSPVPKillsReward> chestRewards )
	{
		float lowThreshold = GSProperties.ByIdAsFloat( LOW_HIGH_CHANCE_CUTOFF_PROPERTY );

		// Only the first chest reward's item is expanded.
		System.Collections.Generic.List<DB.CraftingDB.QuantityChanceItem> items = DB.CraftingDB.FlattenItemQC( chestRewards[0].itemID );
		System.Collections.Generic.List<RewardNode> items2 = new System.Collections.Generic.List<RewardNode>( 10 );
		// One cell per category and rarity pair, so repeated pairs merge into the same node.
		RewardNode[,] data = new RewardNode[GetCategoryCount(), GSCharacter.rarityNames.Count];

		for (int i = 0; i < items.Count; ++i)
		{
			int category = items[i].item.category;
			int rarity = items[i].item.rarity;
			
			if( category == (int)ItemCategory.UnitPiece )
			{
				//get unit piece rarity
				GSCharacter gsCharacter = GSCharacter.ByTokenID(items[i].item.ID);
				if( gsCharacter != null )
					rarity = gsCharacter.rarity - 1;
			}
			else if( category == (int)ItemCategory.GiveCurrency )
				rarity = DB.ItemDB.CurrencyType( items[i].item.ID );

			if( data[category, rarity] == null )
			{
				data[category, rarity] = new RewardNode();
				// Added once on first sight, so items2 holds each pair exactly once.
				items2.Add( data[category, rarity] );
			}

			data[category, rarity].m_Category = (ItemCategory)category;
			data[category, rarity].m_Rarity = rarity;
			data[category, rarity].m_Chance +=  items[i].chance;
			data[category, rarity].m_MinQuantity = Mathf.Min( items[i].minQuantity, data[category, rarity].m_MinQuantity );
			data[category, rarity].m_MaxQuantity = Mathf.Max( items[i].maxQuantity, data[category, rarity].m_MaxQuantity );
			data[category, rarity].m_Items.Add( items[i].item );

			// Recomputed after every merge, so the final rating reflects the total chance. With
			// threshold 0.2: 0.15 gives 0, 0.5 gives 1, and 1.0 gives 2.
			if( data[category, rarity].m_Chance <= lowThreshold )
				data[category, rarity].m_ChanceRating = 0;
			else if( data[category, rarity].m_Chance < ( 1f - Core.Util.EPSILON ) )
				data[category, rarity].m_ChanceRating = 1;
			else
				data[category, rarity].m_ChanceRating = 2;
		}

		items2.Sort(); //This is sorted by drop chance first then category then rarity
		
		return items2;
	}

	public override void ChangeTopConfig()
	{
		if( VillageManager.Instance != null )
			VillageManager.Instance.SetTopVisible( false, true, true, true, true, true, true, false, false, false );
	}
}
