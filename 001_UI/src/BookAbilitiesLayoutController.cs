using System;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Model;
using UI;
using TMPro;
using BELNEZA.FTE;

public class BookAbilitiesLayoutController : BookLayoutBaseController {
	public Transform LeftPage;
	public Transform RightPage;
    public TextMeshProUGUI LeftName;
    public TextMeshProUGUI RightName;

	public int CardsPerPage = 4;

    private EquipLoadoutController _loadoutController;

    private List<ICard> _abilities = new List<ICard>();
	private List<AbilityCardDraggableController> _cards = new List<AbilityCardDraggableController>();
	private int _currentSection = 0;
	private int _maxPages = 1;
    
	public int CurrentSection
	{
		get
		{
			return this._currentSection;
		}
	}
	public int MaxPages
	{
		get
		{
			return this._maxPages;
		}
	}

    /// <summary>
    /// Used to initialize necessary variables
    /// </summary>
    public void Init(EquipLoadoutController loadoutController)
    {
        _loadoutController = loadoutController;
    }
	
    /// <summary>
    /// Initial population of cards for this layout
    /// This function is mainly for initial set up and defaults the card page
    /// To the first page
    /// </summary>
    /// <param name="abilities"> All abilities that this layout controller pool after</param>
    public void SetUpCards(List<ICard> abilities, bool loadLastPage = false)
    {
        this._currentSection = 0;
        RefreshCards(abilities, loadLastPage);
    }

	/// <summary>
	/// Runs through the entire flow to create the necessary cards for a given page
	/// </summary>
	public void RefreshCards(List<ICard> abilities, bool loadLastPage = false)
	{
		this._abilities = abilities;

		// Pages hold CardsPerPage * 2 cards across the left and right page; for example 10
		// abilities with 4 per page give 10 / 8 = 1 plus 1 for the remainder, so 2 pages.
		int remainder = this._abilities.Count % (this.CardsPerPage * 2);
		this._maxPages = this._abilities.Count / (this.CardsPerPage * 2);
		if (remainder != 0)
		{
			this._maxPages++;
		}

		if (loadLastPage)
		{
			// With no abilities _maxPages is 0, so the section stays at 0.
			this._currentSection = Math.Max(0, _maxPages - 1);
		}

		LoadSection();
	}

    /// <summary>
    /// Loads the next page if one exists
    /// If there is no next page, jumps to the next page on the seperate layout controller
    /// </summary>
    public void NextPage()
    {
        // On the last page, or beyond it, paging passes over to the loadout controller instead of
        // wrapping.
        if (this._currentSection >= _maxPages - 1)
        {
            _loadoutController.JumpToCharacter(true);
            return;
        }

        _currentSection++;
        LoadSection();
    }

    /// <summary>
    /// Goes back a page if there is one
    /// If there is no prev page, jumps back to the previous page on the seperate controller
    /// </summary>
    public void PrevPage()
    {
        if (this._currentSection <= 0)
        {
            _loadoutController.JumpToCharacter(false);
            return;
        }


        _currentSection--;
        LoadSection();
    }

    /// <summary>
    /// Handles when a card is released in this layout. Pushes the data to the loadout controller
    /// Like a proxy
    /// </summary>
    public void OnCardReleased(GameObject card, Vector3 position, ICard ability)
    {
        _loadoutController.OnCardReleased(card, position, ability);
    }

    /// <summary>
    /// Check function, pushes up to seperate controller to figure out where the hell we are
    /// </summary>
    public bool IsPositionNearTray(Vector3 pos)
    {
        return _loadoutController.IsPositionNearTray(pos);
    }

    /// <summary>
    /// See above
    /// </summary>
	public bool IsPositionNearTray(Vector4 pos)
	{
		// Casting a Vector4 to Vector3 drops the w component.
		return _loadoutController.IsPositionNearTray((Vector3)pos);
	}

    /// <summary>
    /// Need to preview the card being put in the actual deck as it gets dragged around
    /// </summary>
	public void PreviewEquipping(Vector3 pos)
	{
		this._loadoutController.PreviewEquip(pos);
	}

    /// <summary>
    /// Character swapped so need to update all cards to make sure they are not contained in the selected character's deck
    /// </summary>
	public void OnCharacterUpdated()
    {
		for (int i = 0; i < this._cards.Count; i++)
		{
			this._cards[i].SetAbilityEquipped(this._loadoutController.IsAbilityEquipped(this._cards[i].GetCardData()));
		}
    }

    /// <summary>
    /// Ability got upgraded by an outside source
    /// So need to replace it here and on the loadout controller
    /// </summary>
	public void OnAbilityUpdated(string id, ICard ability, bool upgrade = true)
	{
		for (int i = 0; i < this._abilities.Count; i++)
		{
			if (this._abilities[i].Id().Equals(id))
			{
                this._abilities[i] = ability;    
				break;
			}
		}
		for (int j = 0; j < this._cards.Count; j++)
		{
			if (ability.Id().Equals(this._cards[j].GetCardData().Id()))
			{
				this._cards[j].Init(ability, this);
				break;
			}
		}
		this._loadoutController.OnAbilityUpdated(id, ability, upgrade);
    }

    /// <summary>
    /// Toggles input on this layout and on the loadout controller while an ability is held
    /// </summary>
    public void OnAbilityButtonHeld(bool held, AbilityBase originController)
    {

        ToggleAbilitiesInput(held, originController);
        _loadoutController.ToggleAbilityInput(held, originController);

    }

    /// <summary>
    /// Toggles whether or not the abilities should react to input or not (hold popups etc)
    /// </summary>
    public void ToggleAbilitiesInput(bool held, AbilityBase originController)
    {
        
        for (int i = 0; i < _cards.Count; i++)
        {
			if (this._cards[i] == null || this._cards[i] == originController)
            {
                continue;
            }

			this._cards[i].AllowInput(!held);
        }

    }

    /// <summary>
    /// We need to allow input towards ability cards unless they are already equipped
    /// If they are already equipped, we are telling the outside classes that it can't be dragged
    /// </summary>
    public bool CanBeDragged(Ability ability)
	{
		return !this._loadoutController.IsAbilityEquipped(ability);
	}

    /// <summary>
    /// Method for actually changing the current cards when changing page
    /// Any unique effects we want to apply across all layouts would happen in the InternalChangePage function
    /// </summary>
	private void LoadSection()
	{
		for (int i = 0; i < this._cards.Count; i++)
		{
			if (this._cards[i] == null)
			{
				continue;
			}
			this._cards[i].AllowInput(false);
		}

		// The page change runs InternalChangePage as its content step and passes it a callback
		// that must be called when the cards are ready.
		this.ChangePage(new Action<Action>(this.InternalChangePage));
    }

    /// <summary>
    /// See above
    /// </summary>
	private void InternalChangePage(Action onReady)
	{
		// Cards are reused once a full page of slots exists; until then they are rebuilt so the
		// card count can grow to a full page.
		if (this._cards.Count >= this.CardsPerPage * 2)
		{
			this.UpdateCards();
		}
		else
		{
			this.CreateCards();
		}

        string charName = string.Empty;

        // Any equip mode except the default one shows the companions header instead of the
        // character's name.
        if (_loadoutController.GetCurrentEquipMode() != default(EquipLoadoutController.EquipMode))
        {
            charName = LocalizationManager.Instance.Localize("ID_17_3_1_COMPANIONS_HEADER");
        }
        else
        {
            charName = _loadoutController.SelectedCharacter.GetCharacterData().GetLocalizedName();
        }

		this.LeftName.text = charName;
		this.RightName.text = charName;

        if (onReady != null)
		{
			onReady();
		}
	}

    /// <summary>
    /// Creates the actual individual cards where needed
    /// </summary>
	private void CreateCards()
	{
		// Destroys the old card objects and empties _cards before new cards are added.
		foreach (AbilityCardDraggableController current in this._cards)
		{
            GameObject.Destroy(current.gameObject);
        }
		this._cards.Clear();
        
		int firstIndex = this._currentSection * (this.CardsPerPage * 2);
		// Indexes below rightPageStart go to the left page and the rest to the right page.
		int rightPageStart = firstIndex + this.CardsPerPage;
        int endIndex = firstIndex + this.CardsPerPage * 2;
        
        
		for (int i = firstIndex; i < endIndex; i++)
		{
			if (i >= this._abilities.Count)
			{
				break;
			}

            GameObject gameObject = UIManager.LoadPrefab("UI/7.0_Abilities/AbilityCardBookView", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			if (gameObject == null)
			{
				continue;
			}

            if (i < rightPageStart)
            {
                gameObject.transform.SetParent(this.LeftPage, false);
            }
            else
            {
                gameObject.transform.SetParent(this.RightPage, false);
            }

            FtueComponent component = gameObject.GetComponent<FtueComponent>();
			if (component != null)
			{
				component.WorldObject = true;
			}
            AbilityCardDraggableController abilityCardDraggableController = gameObject.GetComponent<AbilityCardDraggableController>();
			if (abilityCardDraggableController != null)
            {
                abilityCardDraggableController.Init(this._abilities[i], this);
                abilityCardDraggableController.SetAbilityEquipped(this._loadoutController.IsAbilityEquipped(this._abilities[i]));
				this._cards.Add(abilityCardDraggableController);
			}
        }
	}

    /// <summary>
    /// Updates already created cards if they can
    /// </summary>
	private void UpdateCards()
	{
		int firstIndex = this._currentSection * (this.CardsPerPage * 2);
		for (int i = 0; i < this._cards.Count; i++)
		{
			int abilityIndex = firstIndex + i;
			// Slots past the end of the list are hidden, not destroyed, so a fuller page later can
			// reuse them.
			if (abilityIndex >= this._abilities.Count)
			{
				_cards[i].gameObject.SetActive(false);
			}
			else
			{
                _cards[i].gameObject.SetActive(true);
                
                AbilityCardDraggableController card = _cards[i];
                if (card != null)
                {
                    card.Init(_abilities[abilityIndex], this);
                    card.SetAbilityEquipped(_loadoutController.IsAbilityEquipped(_abilities[abilityIndex]));
                    card.AllowInput(true);

                    FtueComponent component = card.GetComponent<FtueComponent>();
                    if (component != null)
                    {
                        component.WorldObject = true;
                        // Pooled cards change ability, so the FTUE id is reset to match the new
                        // card.
                        component.ResetId();
                    }
                }
            }
		}
	}

	public void UpdateBookCards()
	{
        for (int i = 0; i < _cards.Count; i++)
        {
            if (_cards[i] != null)
            {
                _cards[i].Refresh();
            }
        }
    }
}
