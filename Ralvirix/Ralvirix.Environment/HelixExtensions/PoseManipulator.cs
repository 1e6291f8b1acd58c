using System;
using System.ComponentModel;
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Model;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions
{
	// for some reason, the result transform is not applied unless Move() is called
	public class PoseManipulator : TransformManipulator3DThatMakesSense, INotifyPropertyChanged
	{
		public event Action PoseManipulationFinished;
		public event PropertyChangedEventHandler PropertyChanged;

		public PoseManipulator()
		{
			EnableScaling = false;

			Mouse3DUp += OnManipulationFinished;
			Mouse3DMove += OnManipulating;
		}

		private void OnManipulationFinished(
			object sender,
			MouseUp3DEventArgs e)
		{
			// Raised first, so bound listeners already see the final pose when finish handlers
			// run.
			RaisePropChanged("ThePose");
			PoseManipulationFinished?.Invoke();
		}

		private void OnManipulating(object sender, MouseMove3DEventArgs e)
		{
			RaisePropChanged("ThePose");
		}

		void RaisePropChanged(string name)
		{
			PropertyChanged?.Invoke(
				this,
				new PropertyChangedEventArgs(name));
		}

		public Pose ThePose
		{
			get
			{
				// Rebuilt from the target's model matrix on every read; throws if Target is null.
				return new Pose(Target.SceneNode.ModelMatrix);
			}
			set
			{
				Move(value.ToTransform3D());
				RaisePropChanged("ThePose");
			}
		}
	}
}
