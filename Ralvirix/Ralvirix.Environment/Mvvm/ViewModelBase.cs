using System;
using System.Linq;
using System.Linq.Expressions;

using Prism.Navigation;

using at2.DotNet;

namespace Ralvirix.Environment.Mvvm
{
    /// <summary>
    /// Base for view models that WorkingDestructibleRegionBehavior can destroy when their view
    /// leaves a region.
    /// </summary>
    public abstract class ViewModelBase
		: ModelBase
		, IDestructible
	{
		protected ViewModelBase()
		{
		}

		/// <summary>
		/// Loader will call destroy on any Views that have this ViewModel as their DataContext as a result of their Region being dettached from App.
		/// </summary>
		/// <returns></returns>
		public virtual void Destroy()
		{
		}
	}
}
