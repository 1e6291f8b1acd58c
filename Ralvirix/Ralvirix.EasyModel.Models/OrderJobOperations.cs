/*
 * Turns an order into its list of manufacturing jobs. DetermineJobs collects one job per
 * manufacturable scan file. For configurable orders it asks AnalyseOrder for the jaw prints, then
 * adds design, precalibration, print, implant, stump and gingiva jobs for each print, followed by
 * the per-order material and articulation jobs. Steps may add null when a job does not apply, and
 * all nulls are removed before the list is returned.
 */
using System.Collections.Generic;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	public static class OrderJobOperations
	{
		/// <summary>
		/// Checks the two jaw slots, index 0 and 1, so both scan arrays need at least two entries.
		/// </summary>
		private static OrderReport AnalyseOrder(OrderConfigurable pFor)
		{
			OrderReport report = new OrderReport();
			Scan[] scans = pFor.JawBoneFiles;
			Scan[] scansAdditional = pFor.AdditionalFiles;
			for (var i = 0; i < 2; i++)
			{
				report.HasScan[i] = scans[i] != null;
				report.HasAdditionalScan[i] = scansAdditional[i] != null;
				if (report.HasScan[i])
				{
					report.Prints.Add(pFor.EditJaw.Bones[i]);
				}
			}

			AddDuplicates(pFor, report);
			if (report.Prints.Count>0)
			{
				// Moves prints with modified teeth ahead of the rest. List.Sort is not stable, so
				// the order among equal prints is not kept, and only the print that ends up first
				// gets IsFirst.
				report.Prints.Sort((x, y) => x.IsTeethModified && !y.IsTeethModified ? -1 : !x.IsTeethModified && y.IsTeethModified ? 1 : 0);
				for (int i = 0; i < report.Prints.Count; i++)
				{
					report.Prints[i].IsFirst = (i == 0);
				}
			}
			return report;
		}

		private static void AddDuplicates(OrderConfigurable pFor, OrderReport pReport)
		{
			if (pReport.HasScan[0] && pFor.ModelDuplicateInfo.DuplicateMaxilla)
			{
				pReport.Prints.Add(new JawBone(0) {IsDuplicate = true, IsOverridden = pReport.HasAdditionalScan[0]});
			}

			if (pReport.HasScan[1] && pFor.ModelDuplicateInfo.DuplicateMandible)
			{
				pReport.Prints.Add(new JawBone(1) {IsDuplicate = true, IsOverridden = pReport.HasAdditionalScan[1]});
			}
		}

		public static IList<Job> DetermineJobs(OrderMinimum pFor)
		{
			List<Job> jobs = new List<Job>();
			OnDetermineJobs(pFor, jobs);
			jobs.RemoveAll(job => job == null);
			return jobs;
		}

		private static void OnDetermineJobs(OrderMinimum pFor, IList<Job> pJobs)
		{
			foreach (var file in pFor.Files)
			{
				pJobs.Add(((file as Scan)?.Type as ManufacturableScanType)?.JobPrint);
			}

			if (pFor is OrderConfigurable c)
			{
				OrderReport report = AnalyseOrder(c);
				bool isDoubleJaw = c.PrintModelShape.IsQuadrant;
				// One instance is shared by every print; it is set to null when Tag is empty or
				// the order is Designed.
				Job precalibration = new Job() { Name = "200 207" };
				if (string.IsNullOrEmpty(c.Tag))
				{
					precalibration = null;
				}

				if (c.Type == OrderTypes.Designed)
				{
					precalibration = null;
				}

				foreach (TeethHolderBase print in report.Prints)
				{
					Job designJob = print.JobDesign;
					if (c.Type != OrderTypes.DesignPending)
					{
						designJob = null;
					}

					pJobs.Add(designJob);
					pJobs.Add(precalibration);
					if (c.PrintModelShape.IsOrthodontist)
					{
						pJobs.Add(new Job { Name = "200 007"});
					}
					else
					{
						pJobs.Add(TeethHolderBase.DeterminePrintJob(print, !isDoubleJaw));
					}

					//Identify implants.
					int expectednumber = 1;
					// One implant is expected per print, so 3 implants add 2 implant jobs, and 0
					// or 1 implants add none.
					for (int k = 0; k < print.ModifierCount<Implant>() - expectednumber; k++)
					{
						pJobs.Add(Implant.StaticJobDefault);
					}
					//Identify Stump.
					expectednumber = (print.ModifierCount<Implant>() > 0 ? 0 : 1); //if an implant is there then the stump is expected to amount to 0, because if it were placed without an implant, it has to be printed with a stump (if it does not have a gingivastump).
					// Without implants, 2 stumps add 1 stump job; with an implant, 2 stumps add 2.
					for (int k = 0; k < print.StumpOrNeighbouringCount - expectednumber; k++)
					{
						pJobs.Add(Stump.StaticJobDefault);
					}

					for (int k = 0; k < print.GingivaCount(); k++)
					{
						pJobs.Add(new Job { Name = "200 170" });
					}
				}

				if (c.IsMaterialStumpConfigurable && c.MaterialModel.Name != c.MaterialStump.Name)
				{
					pJobs.Add(new Job {Name = "200 209"});
				}

				pJobs.Add(c.SonderartikulationChoice?.TheJob);
			}
		}
	}
}
