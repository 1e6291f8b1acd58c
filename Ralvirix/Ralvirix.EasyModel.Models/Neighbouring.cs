using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> A removable neighbouring tooth; made of the stump material and printed with the stump job. </summary>
	public class Neighbouring : RemovableBase, IManufacturable
	{
		public Neighbouring()
		{
			Name = Ralvirix.EasyModel.Localization.Strings.Catalogue_ToothSpotModifier_Neighbouring;
		}

		protected Neighbouring(Neighbouring pOriginal) : base(pOriginal)
		{
			Name = pOriginal.Name;
		}

		public Job JobPrint
		{
			get { return Stump.StaticJobDefault; }
		}

		public override ToothSpotModifierBase Clone()
		{
			return new Neighbouring(this);
		}
	}
}
