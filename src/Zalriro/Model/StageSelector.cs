using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Zalriro
{
	/// <summary>
	/// One selection of <see cref="StageSelector"/>.
	/// </summary>
	public class StageSelection
	{
		public StageSelection(UserStageInfo selection)
		{
			this.Selection = selection;
		}

		/// <summary>
		/// The selected stage (null when no stage is released).
		/// </summary>
		public UserStageInfo Selection { get; private set; }
	}

	/// <summary>
	/// The stage selection over gv's released stages. <see cref="set"/> and <see cref="add"/> clamp
	/// to the released range and always emit, even when the index stays the same.
	/// </summary>
	public class StageSelector
	{
		public StageSelector()
		{
			this.selectStage = new ReactiveProperty<StageSelection>();
			this.SelectStageBackground = this.onChangeSelectionAsObservable()
				.Select(x => x.Selection.StageId)
				.DistinctUntilChanged()
				.SelectMany(id => StageLoader.load(id))
				.ToReadOnlyReactiveProperty();
		}

		private ReactiveProperty<StageSelection> selectStage;

		private int Index { get; set; }

		/// <summary>
		/// The current selection (null before the first set).
		/// </summary>
		public IReadOnlyReactiveProperty<StageSelection> SelectStage
		{
			get { return this.selectStage; }
		}

		/// <summary>
		/// The background of the selected stage.
		/// </summary>
		public IReadOnlyReactiveProperty<Sprite> SelectStageBackground { get; private set; }

		/// <summary>
		/// The released stages of gv.
		/// </summary>
		public IObservable<IReadOnlyReactiveCollection<UserStageInfo>> onActiveReleasedStagesAsync()
		{
			return Observable.Defer(() => Observable.Return(gv.Instance.ReleasedStages));
		}

		/// <summary>
		/// The current selection on subscribe and each selection after it.
		/// </summary>
		public IObservable<StageSelection> onChangeSelectionAsObservable()
		{
			return this.selectStage.Where(x => x != null && x.Selection != null);
		}

		/// <summary>
		/// Moves the selection by diff.
		/// </summary>
		public void add(int diff)
		{
			this.set(this.Index + diff);
		}

		/// <summary>
		/// Selects the released stage at index (clamped to the released range) and emits it.
		/// </summary>
		public void set(int index)
		{
			var stages = gv.Instance.ReleasedStages;
			this.Index = Math.Max(0, Math.Min(index, stages.Count - 1));
			this.selectStage.SetValueAndForceNotify(new StageSelection(stages.ElementAtOrDefault(this.Index)));
		}
	}
}
