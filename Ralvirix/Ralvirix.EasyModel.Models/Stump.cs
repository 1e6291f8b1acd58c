/*
 * A RemovableBase named from the localized stump catalogue string, whose JobPrint returns one
 * shared static Job.
 */
using at2.DotNet;
using At2MeshDllWrapper;
using SharpDX;
using Ralvirix.Environment.Models;

using System.Windows;

namespace Ralvirix.EasyModel.Models
{
    public class Stump : RemovableBase, IManufacturable
    {
        public Stump ()
        {
            Name = Ralvirix.EasyModel.Localization.Strings.Catalogue_ToothSpotModifier_Stump;
        }

        /// <summary>
        /// Copies only the name here; the base copy constructor subscribes the seam handler for the
        /// clone.
        /// </summary>
        protected Stump (Stump pOriginal) : base (pOriginal)
        {
            Name = pOriginal.Name;
        }

        public static Job StaticJobDefault { get; } = new Job () { Name = "200 004" };

        public Job JobPrint
        {
            get { return StaticJobDefault; }
        }

        public override ToothSpotModifierBase Clone ()
		{
            return new Stump (this);
        }
    }
}
