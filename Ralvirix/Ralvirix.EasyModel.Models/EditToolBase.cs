using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> A tool of an edit process; at most one is active at a time (see OrderEditing.ActiveEditTool). </summary>
	public abstract class EditToolBase : ModelBase
	{
		private bool _IsActive;

		public bool IsActive
		{
			get { return _IsActive; }
			set { SetProperty(ref _IsActive, value); }
		}
	}
}
