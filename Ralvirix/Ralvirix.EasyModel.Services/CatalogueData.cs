/*
 * Builds the implant manufacturer catalogue from a CSV resource bundled with the application,
 * grouping systems under their manufacturer by name. Each line is parsed on its own, so a
 * malformed line is reported and skipped while the rest still load. Whatever was read is returned
 * with an AnyOtherManufacturer entry appended last, even when the resource cannot be opened at
 * all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.WpfExtensions;
using Ralvirix.Models.Operations;

namespace Ralvirix.EasyModel.Services
{
	public static class CatalogueData
	{
		public static ImplantManufacturer[] ReadImplantManufacturers()
		{
			// Keyed by trimmed manufacturer name, so every line naming the same manufacturer adds
			// its system to one shared entry; a repeated system line is added twice.
			var list = new Dictionary<string, ImplantManufacturer>();

			try
			{
				var uriResource = ResourceAccess.PackUri("Assets/ImplantsList.csv");
				var streamResourceInfo = Application.GetResourceStream(uriResource);
				using (var sr = new StreamReader(streamResourceInfo.Stream))
				{
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						try
						{
							var vs = line.Split("$");

							// Fields are separated by '$' and a line needs exactly five:
							// manufacturer, system, mesh archive, base and abutment path. Only the
							// first two must be non-blank.
							ExceptionErrorHandling.Require(vs.Length == 5, "ImplantsList.csv Entry.Length == 5");

							var tManufacturerName = vs[0].Trim();
							ExceptionErrorHandling.Require(!string.IsNullOrWhiteSpace(tManufacturerName), "tManufacturerName filled");

							var tSystemName = vs[1].Trim();
							ExceptionErrorHandling.Require(!string.IsNullOrWhiteSpace(tSystemName), "tSystemName filled");

							var tMeshArchivePath = vs[2].Trim();
							var tBasePath = vs[3].Trim();
							var tAbutmentPath = vs[4].Trim();

							if (!list.ContainsKey(tManufacturerName))
							{
								list[tManufacturerName] = new ImplantManufacturer { Name = tManufacturerName };
							}
							list[tManufacturerName].ImplantSystems.Add(new ImplantSystem
							{
								Name = tSystemName,
								MeshArchivePath = tMeshArchivePath,
								BasePath = tBasePath,
								AbutmentPath = tAbutmentPath
							});
						}
						catch (Exception ex)
						{
							ex.DealMessageError();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}

			var result = new List<ImplantManufacturer>(list.Count);
			foreach (var manKv in list)
			{
				result.Add(manKv.Value);
			}
			result.Add(new AnyOtherManufacturer());
			return result.ToArray();
		}
	}
}
