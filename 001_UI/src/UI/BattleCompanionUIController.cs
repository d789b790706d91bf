/*
 * Drives a battle widget for a companion actor. Init wires the shared enemy UI controller with
 * following and the target reticle off, then uses the actor's character ID to set the rarity gem
 * and portrait. UpdateWidget shows the skull and greys the portrait when the actor is dead.
 */
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;

namespace UI
{
public class BattleCompanionUIController : MonoBehaviour
{
	private ActorController _actor = null;
	[SerializeField] public EnemyUIController UIController;
	[SerializeField] public UnityEngine.UI.Image Portrait;
	[SerializeField] public GameObject SkullContainer;
	[SerializeField] public UIMaterialController PortraitMatControl;
	[SerializeField] public AbilityRarityGem RarityGem;

	public void Init( ActorController actor )
	{
		// A null actor leaves _actor unset, so later UpdateWidget calls return at once.
		if( actor == null )
		{
			return;
		}

		// The actor is stored before the data lookups, so if a lookup fails and Init returns
		// early, later UpdateWidget calls still track death.
		_actor = actor;
		UIController.Init( actor );	
		UIController.FollowTarget = false;
		UIController.UseTargetReticle = false;

		CharacterData characterData = _actor.CharacterBase.GetCharacterData();
		if( characterData == null )
		{
			Debug.LogError( $"Could not find companion data for: {_actor}" );
			return;
		}
		CompanionData data = GamedataManager.Instance.Gamedata.Companions.FindByPK( characterData.ID );
		if( data == null )
		{
			Debug.LogError( $"Could not find companion data for: {characterData.ID}" );
			return;
		}
		if( RarityGem != null )
		{
			RarityGem.Init( data.Rarity );
		}
		string icon = $"UI/CommonIcons/Characters/icon_{characterData.ID}";
		// The prefix is stripped anywhere in the path, so ID "comp_knight" loads
		// "UI/CommonIcons/Characters/icon_knight".
		if( icon.Contains( "comp_" ) )
		{
			icon = icon.Replace( "comp_", string.Empty );
		}
		Sprite sprite = UIManager.LoadSprite( icon, false, AssetStorage.TEMPORARY );
		// If the load fails, the current portrait sprite stays.
		if( sprite != null )
		{
			Portrait.sprite = sprite;
		}

		UpdateWidget();
	}

	public void UpdateWidget()
	{
		if( _actor == null )
		{
			return;
		}

		UIController.MarkDirty();
		SkullContainer.SetActive( _actor.Dead );
		if( PortraitMatControl != null )
		{
			// 1 fully desaturates the portrait of a dead actor, and 0 restores its colour.
			PortraitMatControl.desaturation = _actor.Dead ? 1f : 0f;
		}
	}
}
}
