/*
 * Builds the fixed choices orders pick from and registers each one in a persistent page table.
 * Establish stores an entry under an address made of a kind and a key and returns that same
 * instance, so each list and the table hold one object. Keys come from an entry's
 * ProposedPersistentAdress or are given explicitly; implant makers and their systems come from
 * ImplantManufacturers, which must be set first. ReadPlate supplies the meshes of the two model
 * plate attachments from an STL resource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.WpfExtensions;
using Ralvirix.Models.Operations;
using SharpDX;
using Ralvirix.Environment.Catalogue;
using Ralvirix.Environment.Models;
using Ralvirix.EasyModel.Localization;

namespace Ralvirix.EasyModel.Models
{
	/// <summary>
	/// The choices an order refers to. ConstructDefault builds them and establishes each under a fixed address
	/// "catalogue.&lt;kind&gt;.&lt;key&gt;", so that an order's references to them resolve again after loading.
	/// </summary>
	public static class Catalogue
	{
		/// <summary> Types of the files of a configurable order; [0] is the maxilla, [1] the mandible. </summary>
		public static IList<ScanType> ScanTypes { get; private set; }

		/// <summary> Types of the files of a minimum order, each printed with its own job. </summary>
		public static IList<ScanType> ScanTypesUnconfigurable { get; private set; }

		/// <summary>
		/// Like every list here, null until ConstructDefault has run; the materials carry the stump
		/// material catalogue's ids as KnownId.
		/// </summary>
		public static IList<Material> Materials { get; private set; }

		public static IList<ModelShape> ModelShapes { get; private set; }

		/// <summary> [0] duplicates nothing, the default of a new order. </summary>
		public static IList<ModelDuplicates> ModelDuplicatesPossibilities { get; private set; }

		public static IList<Sonderartikulation> Sonderartikulations { get; private set; }

		public static IList<SocketProtection> SocketProtections { get; private set; }

		public static IList<GingivaCutType> GingivaCutTypes { get; private set; }

		public static IList<AttachmentTypeBase> AttachmentTypes { get; private set; }

		public static IList<OrderType> OrderTypes { get; private set; }

		/// <summary> Set by the start before ConstructDefault, which establishes them and their systems. </summary>
		public static ImplantManufacturer[] ImplantManufacturers { get; set; }

		/// <summary>
		/// Each entry is established as it is built, so references resolved after this call find
		/// the instances stored in these lists; run before ImplantManufacturers is set, it
		/// establishes no makers or systems.
		/// </summary>
		public static void ConstructDefault(PersistentPageTable pTable)
		{
			// The two jaw types' JawBoneTypeId values, 0 and 1, match their positions in this
			// list.
			ScanTypes = new List<ScanType>
			{
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "maxilla", Name = Strings.Catalogue_ScanType_Maxilla, IsMaxilla = true, IsJawBone = true, JawBoneTypeId = 0 }),
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "mandible", Name = Strings.Catalogue_ScanType_Mandible, IsMandible = true, IsJawBone = true, JawBoneTypeId = 1 }),
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "occlusion", Name = "Okklusion", IsOcclusion = true }),
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "stump", Name = Strings.Catalogue_ToothSpotModifier_Stump, IsRemoveable = true }),
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "gingiva", Name = "Gingiva", IsGingiva = true }),
				Establish(pTable, "scan-type", new ScanType { ProposedPersistentAdress = "abutments", Name = "Abutments", HasAbutments = true }),
			};
			// These share the kind "scan-type" with ScanTypes, and the "print-" keys keep their
			// addresses apart, e.g. catalogue.scan-type.print-maxilla beside
			// catalogue.scan-type.maxilla. The stump type takes its job from
			// Stump.StaticJobDefault instead of a new Job.
			ScanTypesUnconfigurable = new List<ScanType>
			{
				Establish(pTable, "scan-type", new ManufacturableScanType { ProposedPersistentAdress = "print-maxilla", Name = Strings.Catalogue_ScanType_Maxilla, IsMaxilla = true, JobPrint = new Job { Name = "200 000" } }),
				Establish(pTable, "scan-type", new ManufacturableScanType { ProposedPersistentAdress = "print-mandible", Name = Strings.Catalogue_ScanType_Mandible, IsMandible = true, JobPrint = new Job { Name = "200 000" } }),
				Establish(pTable, "scan-type", new ManufacturableScanType { ProposedPersistentAdress = "print-stump", Name = Strings.Catalogue_ToothSpotModifier_Stump, IsRemoveable = true, JobPrint = Stump.StaticJobDefault }),
				Establish(pTable, "scan-type", new ManufacturableScanType { ProposedPersistentAdress = "print-gingiva", Name = "Gingiva", IsGingiva = true, JobPrint = new Job { Name = "200 170" } }),
			};

			// Materials are keyed explicitly, e.g. "hs-kera" gives catalogue.material.hs-kera.
			Materials = new List<Material>
			{
				Establish(pTable, "material", "gips", new Material { Name = "Gips", KnownId = StumpMaterialCatalogue.ID_GIPS }),
				Establish(pTable, "material", "hs-kera", new Material { Name = "HS-Kera", KnownId = StumpMaterialCatalogue.ID_HS_KERA }),
				Establish(pTable, "material", "kera-only", new Material { Name = "Kera", KnownId = StumpMaterialCatalogue.ID_KERA_ONLY }),
			};
			// Two shapes require modifiers; the quadrant one is also marked IsQuadrant.
			ModelShapes = new List<ModelShape>
			{
				Establish(pTable, "model-shape", "situation", new ModelShape { Name = "Situationsmodell" }),
				Establish(pTable, "model-shape", "modified", new ModelShape { Name = "Sägemodell", RequiresModifiers = true }),
				Establish(pTable, "model-shape", "quadrant", new ModelShape { Name = "Quadrantenmodell", RequiresModifiers = true, IsQuadrant = true }),
				Establish(pTable, "model-shape", "orthodontist", new ModelShape { Name = "KFO-Modell", IsOrthodontist = true }),
			};
			// The entry's flags, not its position, tell which jaws are duplicated; "both" sets the
			// two flags together.
			ModelDuplicatesPossibilities = new List<ModelDuplicates>
			{
				Establish(pTable, "model-duplicates", "none", new ModelDuplicates { Name = "Keine Duplikate" }),
				Establish(pTable, "model-duplicates", "maxilla", new ModelDuplicates { Name = "Duplikat " + Strings.Catalogue_ScanType_Maxilla, DuplicateMaxilla = true }),
				Establish(pTable, "model-duplicates", "mandible", new ModelDuplicates { Name = "Duplikat " + Strings.Catalogue_ScanType_Mandible, DuplicateMandible = true }),
				Establish(pTable, "model-duplicates", "both", new ModelDuplicates { Name = "Duplikat beider Kiefer", DuplicateMaxilla = true, DuplicateMandible = true }),
			};
			// a Sonderartikulation establishes itself under the address it is given
			Sonderartikulations = new List<Sonderartikulation>
			{
				new Sonderartikulation("catalogue.sonderartikulation.none", false) { Name = "Keine" },
				new Sonderartikulation("catalogue.sonderartikulation.described", true) { Name = "Sonderartikulation", TheJob = new Job { Name = "Sonderartikulation" } },
			};
			// Both entries are keyed by their ProposedPersistentAdress; SocketProtection.Default
			// comes first.
			SocketProtections = new List<SocketProtection>
			{
				Establish(pTable, "socket-protection", SocketProtection.Default),
				Establish(pTable, "socket-protection", new SocketProtection("Keiner", "none")),
			};
			// GingivaCutType.Default comes first; the free form entry ends up at
			// catalogue.gingiva-cut-type.freeform.
			GingivaCutTypes = new List<GingivaCutType>
			{
				Establish(pTable, "gingiva-cut-type", GingivaCutType.Default),
				Establish(pTable, "gingiva-cut-type", new GingivaCutType { Name = "Freiform", ProposedPersistentAdress = "freeform" }),
			};
			// The list holds several attachment subtypes and is established in one loop below;
			// Default is at index 0. A plate whose resource cannot be read gets a null Mesh.
			AttachmentTypes = new List<AttachmentTypeBase>
			{
				AttachmentTypeBase.Default,
				new AttachmentType_ArticulatorPins("Halterung zwei Stifte", 1, "artpinsdouble"),
				new AttachmentType_ArticulatorPins("Steg", 2, "artpinsbar"),
				new AttachmentType_Plate0("Modellplatte " + Strings.Catalogue_ScanType_Maxilla, 0, "plate0maxilla") { Mesh = ReadPlate(true) },
				new AttachmentType_Plate0("Modellplatte " + Strings.Catalogue_ScanType_Mandible, 1, "plate0mandible") { Mesh = ReadPlate(false) },
				new AttachmentType_Engraving("Gravur", 0, "engraving"),
			};
			// Each entry is keyed by its own ProposedPersistentAdress; the return value is not
			// needed, as the list already holds the instance.
			foreach (AttachmentTypeBase lType in AttachmentTypes)
				Establish(pTable, "attachment-type", lType);
			// Models.OrderTypes names the type, because inside this class OrderTypes is the
			// property being assigned.
			OrderTypes = new List<OrderType>
			{
				Establish(pTable, "order-type", "design-pending", Models.OrderTypes.DesignPending),
				Establish(pTable, "order-type", "designed", Models.OrderTypes.Designed),
			};

			// A null ImplantManufacturers counts as empty, so nothing is established for makers.
			foreach (ImplantManufacturer lManufacturer in ImplantManufacturers ?? new ImplantManufacturer[0])
			{
				// the catch-all maker's name is localized, so it gets a fixed key
				string lKey = lManufacturer is AnyOtherManufacturer ? "any-other" : lManufacturer.Name;
				// E.g. a maker named "X" is stored at catalogue.implant-manufacturer.X, the
				// catch-all maker at catalogue.implant-manufacturer.any-other.
				Establish(pTable, "implant-manufacturer", lKey, lManufacturer);
				// Systems are keyed under their maker's key, e.g. catalogue.implant-system.X.S, so
				// equally named systems of different makers get distinct addresses.
				foreach (ImplantSystem lSystem in lManufacturer.ImplantSystems)
					Establish(pTable, "implant-system", lKey + "." + lSystem.Name, lSystem);
			}
		}

		/// <summary>
		/// For entries that propose their own address; the constraint makes
		/// ProposedPersistentAdress available as the key.
		/// </summary>
		private static T Establish<T>(PersistentPageTable pTable, string pKind, T pEntry) where T : IProposesPersistentAdress
		{
			return Establish(pTable, pKind, pEntry.ProposedPersistentAdress, pEntry);
		}

		/// <summary>
		/// The model plate of this assembly's resources, centred; the maxilla's is turned over (as Attachment_Plate0
		/// does with its own).
		/// </summary>
		private static PhysicalGeometry ReadPlate(bool pFlipped)
		{
			// Any failure, such as a missing resource or an unreadable file, is reported through
			// DealMessageError and gives null, so ConstructDefault carries on.
			try
			{
				using (var lStream = Application.GetResourceStream(ResourceAccess.PackUri("Ralvirix.EasyModel.Models", "Assets/PolyhedronDb/Modellplatte0.stl")).Stream)
				{
					MeshGeometry3D lPlate = PolyhedronExchange.Import(lStream, "stl");
					// Centring first makes the half turn below spin the plate about its own
					// centre.
					lPlate.MoveOrigin(lPlate.Bound.Center);
					// RotationZ(π) is a half turn about the Z axis.
					return new PhysicalGeometry(pFlipped ? lPlate.Transformed(Matrix.RotationZ(MathF.PI)) : lPlate);
				}
			}
			catch (Exception e)
			{
				e.DealMessageError();
				return null;
			}
		}

		/// <summary>
		/// The one place addresses are composed; it returns the entry so calls can sit inside list
		/// initializers.
		/// </summary>
		private static T Establish<T>(PersistentPageTable pTable, string pKind, string pKey, T pEntry)
		{
			pTable.Establish("catalogue." + pKind + "." + pKey, pEntry);
			return pEntry;
		}
	}
}
