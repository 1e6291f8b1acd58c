/*
 * Holds the eight tooth spots of one jaw quadrant, keeps their names derived from the quadrant's
 * name, and counts spots carrying a given modifier type or a gingiva cut.
 */
using at2.DotNet;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Quadrant : TeethHolderBase
	{
		protected const int TOOTH_SPOT_COUNT_ADULT = 8;

		public Quadrant()
		{
			for (int n = 0; n < TOOTH_SPOT_COUNT_ADULT; n++)
				ToothSpots.Add(new ToothSpot());
		}
		
		[DataMember(Name = "tooth-spots")]
		public List<ToothSpot> ToothSpots { get; set; } = new List<ToothSpot> ();

		/// <summary>
		/// Keeps only the last eight spots of the deserialized list: with ten entries the range
		/// starts at index 2, and fewer than eight make GetRange throw.
		/// </summary>
		[OnDeserialized]
		private void Quadrant_OnDeserialized (StreamingContext p)
		{
			ToothSpots = ToothSpots.GetRange (ToothSpots.Count - TOOTH_SPOT_COUNT_ADULT, TOOTH_SPOT_COUNT_ADULT);
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			// A quadrant named Q gives spot names Q1 through Q8.
			if (args.From("Name"))
				for (int n = 0; n < ToothSpots.Count; n++)
					ToothSpots[n].Name = Name + (n + 1);
		}

		public override int _CountModifiers<ModifierType>()
		{
			int count = 0;
			foreach (var ts in ToothSpots)
				if ((ts.Modifier is ModifierType))
					++count;

			return count;
		}

		public override int _CountGingivas()
		{
			int count = 0;
			foreach (var ts in ToothSpots)
				if (ts.CutGingiva)
					++count;

			return count;
		}

		public override void ClearCache(int variant = 0)
		{
		}
	}
}
