/*
 * Lists a node's enemies in a scroll view, with one EnemyCellWidget per EnemyConfig. Init makes
 * this object the scroll view's delegate and stores the list that CellCount and SetCell read, so
 * Init must run before the scroll view asks for cells.
 */
namespace UI
{
	using System.Collections.Generic;
	using BELNEZA.Keystone.UI;
	using UnityEngine;

	public class EnemyConfig
	{
		public int Count;
		public BELNEZA.Client.Model.Character Character;
	}

	public class NodePopupEnemiesController : MonoBehaviour, IScrollViewDelegate
	{
		[UnityEngine.SerializeField] public ScrollView ScrollView;
		
		private List<EnemyConfig> _enemies;

		public void Init(List<EnemyConfig> enemies)
		{
			ScrollView.Delegate = this;

			// The list is kept by reference, so later changes to it appear on the next rebuild.
			_enemies = enemies;
		}

		#region IScrollViewDelegate
		public int CellCount()
		{
			return _enemies.Count;
		}

		public string GetCellPath(int index)
		{
			return "UI/Widgets/EnemyCellWidget";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			EnemyConfig config = _enemies[index];

			// The enemy prefab is read through ItemCellWidgetController, which takes the whole
			// config.
			ItemCellWidgetController itemCell = cell.GetComponent<ItemCellWidgetController>();
			itemCell.Init(config);
		}
		#endregion
	}
}
