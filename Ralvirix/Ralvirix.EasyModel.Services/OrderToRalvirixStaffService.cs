/*
 * Produces a plain-text order document by filling placeholder tokens in text templates loaded from
 * application resources. The order's shared fields, requested jobs and file list are filled for
 * every order. Configurable orders also get patient, staff, material and per-tooth details, built
 * from the tooth-spot and implant templates. Any exception is reported and a fixed fallback
 * message is returned instead of a partial document.
 */
using Ralvirix.Models;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.Services;
using Ralvirix.Environment.WpfExtensions;
using Ralvirix.EasyModel.Localization;
using System;
using at2.DotNet;

namespace Ralvirix.EasyModel.Services
{
	public class OrderToRalvirixStaffService : IOrderToRalvirixStaffService
	{
		private IUserService _UserService;
		public string CreateDocumentText(OrderMinimum pFor)
		{
			try
			{
				// The base template depends on whether the order is configurable; the other three
				// are entry templates copied once per file, tooth spot or implant.
				var baseline = pFor is OrderConfigurable ?
					ResourceAccess.ReadString(ResourceAccess.PackUri("Assets/Order_Configurable.txt")) :
					ResourceAccess.ReadString(ResourceAccess.PackUri("Assets/Order_Minimum.txt"));
				var entryFiletemplate = ResourceAccess.ReadString(ResourceAccess.PackUri("Assets/Order_Entry_Scan.txt"));
				var entryToothSpottemplate = ResourceAccess.ReadString(ResourceAccess.PackUri("Assets/Order_Entry_ToothSpot.txt"));
				var entryImplantSystemTemplate = ResourceAccess.ReadString(ResourceAccess.PackUri("Assets/Order_Entry_Implant.txt"));

				ReplaceToken(ref baseline, "{AppVersion}", AssemblyExtensions.GetApplicationInfo()?.ProductVersion);
				ReplaceToken(ref baseline, "{CustomerNumber}", _UserService.AuthenticationInfo.CustomerNumber);

				ReplaceToken(ref baseline, "{Id}", pFor.ExchangeId);
				ReplaceToken(ref baseline, "{RandomId}", pFor.FixedRandomId);
				ReplaceToken(ref baseline, "{SentTime}", pFor.SentTime.ToString("g"));
				ReplaceToken(ref baseline, "{Remarks}", pFor.Remarks);

				// A failure in job determination is reported on its own, leaving the {Jobs} token
				// unreplaced while the rest of the document is still built.
				try
				{
					var requestedJobsString = "";
					var requestedJobs = OrderJobOperations.DetermineJobs(pFor);
					foreach (var requestedJob in requestedJobs)
					{
						requestedJobsString += requestedJob.Name + "\n";
					}
					ReplaceToken(ref baseline, "{Jobs}", requestedJobsString);
				}
				catch(Exception ex)
				{
					ex.DealMessageError();
				}

				var innerFileAssembled = "";
				foreach (var file in pFor.Files)
				{
					var innerFile = entryFiletemplate;
					ReplaceToken(ref innerFile, "{FileName}", file.FileName);
					// A file that is not a scan has no type and prints the empty placeholder.
					ReplaceToken(ref innerFile, "{Type}", (file as Scan)?.Type?.Name);
					// Each file entry is followed by a blank line. With no files the token becomes
					// the empty-entry placeholder, since ReplaceToken treats an empty string like
					// null.
					innerFileAssembled += (innerFile + "\n\n");
				}
				ReplaceToken(ref baseline, "{Files}", innerFileAssembled);

				var pForC = pFor as OrderConfigurable;
				if (pForC == null)
				{
					// For non-configurable orders the configurable tokens and {Dental} are never
					// substituted.
					return baseline; //early return
				}

				// This touches only the base template's own {Type}, as each file entry's {Type}
				// was already replaced before insertion.
				ReplaceToken(ref baseline, "{Type}", pForC.Type.Name);
				ReplaceToken(ref baseline, "{ForPatient.FullName}", pForC.ForPatient.FullName);
				ReplaceToken(ref baseline, "{Doctor.FullName}", pForC.Doctor.FullName);
				ReplaceToken(ref baseline, "{Technician.FullName}", pForC.Technician.FullName);
				ReplaceToken(ref baseline, "{PrintModelShape}", pForC.PrintModelShape.Name);
				ReplaceToken(ref baseline, "{MaterialModel}", pForC.MaterialModel.Name);
				ReplaceToken(ref baseline, "{MaterialStump}", pForC.IsMaterialStumpConfigurable ? pForC.MaterialStump.Name : null);
				ReplaceToken(ref baseline, "{Tag}", pForC.Tag);
				ReplaceToken(ref baseline, "{SondArtChoice}", pForC.SonderartikulationChoice?.Name);
				ReplaceToken(ref baseline, "{SondArtInfo}", pForC.SonderartikulationInformation);
				ReplaceToken(ref baseline, "{ModelDuplicateInfo}", pForC.ModelDuplicateInfo.Name);


				var additionalFiles = pForC.AdditionalFilesAsList;
				// Indexing requires the list to hold at least two entries, either of which may be
				// null; a shorter list throws and yields the fallback message.
				ReplaceToken(ref baseline, "{AdditionalFiles[0]}", additionalFiles[0]?.FileName);
				ReplaceToken(ref baseline, "{AdditionalFiles[1]}", additionalFiles[1]?.FileName);


				var dentalConfigurationSpecification = "";
				// Tooth-spot lines are only produced for shapes that require modifiers; otherwise
				// {Dental} gets the empty placeholder.
				if (pForC.PrintModelShape.RequiresModifiers)
				{
					foreach (var toothSpot in pForC.EditJaw.ToothSpots)
					{
						var innerModifier = entryToothSpottemplate;
						ReplaceToken(ref innerModifier, "{Name}", toothSpot.Name);

						if (toothSpot.CutGingiva)
						{
							// Plain Replace returns a new string, so innerModifier keeps its
							// {Modifier} token for the modifier line below. A spot can yield a
							// gingiva line, a modifier line and an implant line.
							var modifierLine = innerModifier.Replace("{Modifier}", "Gingiva");
							dentalConfigurationSpecification += (modifierLine + "\n");
						}

						if (toothSpot.Modifier != null)
						{
							var modifierLine = innerModifier.Replace("{Modifier}", toothSpot.Modifier.Name);
							dentalConfigurationSpecification += (modifierLine + "\n");

							if (toothSpot.Modifier is Implant)
							{
								var implant = toothSpot.Modifier as Implant;
								var implantLine = entryImplantSystemTemplate;
								ReplaceToken(ref implantLine, "{Manufacturer}", implant.Manufacturer?.Name);
								ReplaceToken(ref implantLine, "{System}", implant.System?.Name);
								ReplaceToken(ref implantLine, "{CustomSystemDescription}", implant.CustomSystemDescription);
								dentalConfigurationSpecification += (implantLine + "\n");
							}
						}
					}
				}

				ReplaceToken(ref baseline, "{Dental}", dentalConfigurationSpecification);

				return baseline;
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
			return "Dokumenterstellung war nicht möglich. Info in trace.txt";
		}

		public OrderToRalvirixStaffService(IUserService userService)
		{
			_UserService = userService;
		}

		protected void ReplaceToken(ref string pIn, string pToken, string pWith)
		{
			// Null or empty values become the localized empty-entry text, so every token in the
			// output shows something; all occurrences of a token are replaced.
			pIn = pIn.Replace(pToken, (!String.IsNullOrEmpty(pWith)) ? pWith : Strings.OrderDocument_EmptyEntryDefault_Text);
		}
	}
}
