using Ralvirix.Models;
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using Ralvirix.EasyModel.Localization;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralvirix.EasyModel.Models
{
    /// <summary>
    /// DataContract class Order
    /// 
    /// THIS HAS DESIGNED CONFIGURATION.
    /// </summary>
    [DataContract]
    public class OrderPrintCreatable : OrderConfigurable
	{
		#region clone

		/// <summary>
		/// now Jaw.PoseLocal
		/// </summary>
		[Obsolete("now Jaw.PoseLocal")]
        public Pose BaseSystemPose { get => EditJaw.PoseLocal; set => EditJaw.PoseLocal = value; }


        /// <summary>
        /// Defaults to false, so exported meshes stay in their local poses unless the caller sets
        /// this.
        /// </summary>
        bool _DesignOutputGeometriesTotalPoses;
        /// <summary>
        /// True for ModelCollection, False for Design Service. By default I want to use ModelCollection.
        /// </summary>
        public bool DesignOutputGeometriesTotalPoses { get => _DesignOutputGeometriesTotalPoses; set => SetProperty(ref _DesignOutputGeometriesTotalPoses, value); }


        /// <summary>
        /// Export for Designing
        /// </summary>
        public virtual IEnumerable<Tuple<MeshGeometry3D, Scan>> DesignOutputGeometries
        {
            // Lazy iterator: meshes and Scans are rebuilt on each enumeration, and a transformed
            // mesh is a new geometry each time.
            get
            {
                // jaw bone - sectors
                foreach (JawBone lJawBone in EditJaw.Bones)
                {
                    MeshGeometry3D g = lJawBone.BaseAnalogueDifference?.Geometry;
                    if (g == null)
                        continue;

                    // The file name is made from the bone name, so two bones with the same name
                    // give the same file name.
                    Scan scn = new Scan("Ausgabe_Modell_" + lJawBone.Name + ".stl");
                    scn.Type = Catalogue.ScanTypes?.Where(t => t.IsJawBone && t.JawBoneTypeId == lJawBone.JawBoneTypeId).FirstOrDefault();
                    // Scan type is null when the catalogue has no scan types or no match for this
                    // bone type.
                    if (DesignOutputGeometriesTotalPoses)
                        g = g.Transformed(lJawBone.BasePose.ToMatrix());
                    yield return new Tuple<MeshGeometry3D, Scan>(g, scn);
                }

                // spot removables
                foreach (ToothSpotModifierBase lToothSpotModifier in EditJaw.ToothSpotModifier)
                {
                    // Only removable modifiers are exported; other spot modifiers are skipped.
                    RemovableBase lRemovable = lToothSpotModifier as RemovableBase;
                    if (lRemovable == null)
                        continue;

                    MeshGeometry3D g = lRemovable.Physical?.Geometry;
                    if (g == null)
                        continue;

                    // Name combines modifier and spot, e.g. modifier "A" on spot "B" gives
                    // "Ausgabe_A_B.stl".
                    Scan scn = new Scan("Ausgabe_" + lToothSpotModifier.Name + "_" + lToothSpotModifier.Spot.Name + ".stl");
                    scn.Type = Catalogue.ScanTypes?.Where(t => t.IsRemoveable).FirstOrDefault();
                    if (DesignOutputGeometriesTotalPoses)
                        g = g.Transformed(lRemovable.PoseTotal().ToMatrix());
                    yield return new Tuple<MeshGeometry3D, Scan>(g, scn);
                }

                // gingiva-cuts
                foreach (GingivaCut lGingivaCut in GingivaCuts)
                {
                    MeshGeometry3D g = lGingivaCut.Kept?.Geometry;
                    if (g == null)
                        continue;

                    Scan scs = new Scan("Ausgabe_Gingiva_" + lGingivaCut.Name + ".stl");
                    scs.Type = Catalogue.ScanTypes?.Where(t => t.IsGingiva).FirstOrDefault();
                    if (DesignOutputGeometriesTotalPoses)
                        g = g.Transformed(lGingivaCut.PoseTotal().ToMatrix());
                    yield return new Tuple<MeshGeometry3D, Scan>(g, scs);
                }
            }
        }


        /// <summary>
        /// Only use from current order-object, then forget it. After ser/deser, it'd be DesignPending.
        /// </summary>
        public void ConvertToDesigned()
        {
            // Type is set before Files is rebuilt, so listeners on Files already see a Designed
            // order.
            Type = OrderTypes.Designed;
            // Chooses the first special-articulation option that cannot carry info; it becomes
            // null if the catalogue has none.
            SonderartikulationChoice = Catalogue.Sonderartikulations?.Where(t => !t.CanHaveInfo).FirstOrDefault();

            // Scan files are replaced by one output Scan for each exported mesh. The meshes
            // themselves are not kept here.
            Files.Clear();
            foreach (Tuple<MeshGeometry3D, Scan> lScanData in DesignOutputGeometries)
            {
                Files.Add(lScanData.Item2);
            }

            IsDesignReady = true;
        }

        /// <summary>
        /// root holder of output-print dataset
        /// </summary>
        [DataMember(Name = "the-manufacturing-settings")]
        public ManufacturingSettings TheManufacturingSettings { get; private set; } = new ManufacturingSettings();


        /// <summary>
        /// Collection of user-selected gingiva cuts in v.
        /// Must be empty after ser/deser.
        /// Must be generated-anew on each manual design pass
        /// Must be cloned by pointer
        /// </summary>
        [DataMember(Name = "gingiva-cuts")]
        public ObservableCollection<GingivaCut> GingivaCuts { get; } = new ObservableCollection<GingivaCut>();
            

        /// <summary>
        /// optional accessories - like Ejector, FrameVolume, Symmetric, etc.
        /// as descendants of general halters (see ThreeDPlugInScene.SceneObjects / TheJaw.SceneObjects).
        /// </summary>
        [DataMember(Name = "attachments-typed")]         // also Scan, Person - different name...
        public ObservableCollection<AttachmentBase> Attachments { get; } = new ObservableCollection<AttachmentBase>();


        /// <summary>
        /// c'tor
        /// </summary>
        public OrderPrintCreatable()
			: base()
		{
            Attachments.CollectionChanged += OnAttachmentsChanged;
            GingivaCuts.CollectionChanged += GingivaCutsChanged;
        }


        /// <summary>
        /// maintain
        /// </summary>
        private void GingivaCutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps each cut's InOrder back-reference in step with membership: removed cuts drop
            // it and added cuts point to this order.
            e.ForEachOldNew((GingivaCut oldi) => oldi.InOrder = null, (GingivaCut newi) => newi.InOrder = this);
        }


        /// <summary>
        /// maintain
        /// </summary>
        void OnAttachmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            e.ForEachOldNew((AttachmentBase oldi) => oldi.InOrder = null, (AttachmentBase newi) =>
			{
				// A new attachment takes the order's current HasGeometries; later changes arrive
				// through HasGeometriesChanged.
				newi.InOrder = this;
				newi.HasGeometries = HasGeometries;
			});
        }

		protected override void HasGeometriesChanged(bool arg1, bool arg2)
		{
			base.HasGeometriesChanged(arg1, arg2);

			// Bones and modifiers read their geometry through InOrder, so only while geometries are wanted.
			foreach (JawBone lBone in EditJaw.Bones)
				lBone.InOrder = arg2 ? this : null;
			foreach (ToothSpotModifierBase lModifier in EditJaw.ToothSpotModifier)
				lModifier.InOrder = arg2 ? this : null;

            foreach (AttachmentBase lAttachment in Attachments)
			{
				// arg2 is the new value, pushed to every attachment.
				lAttachment.HasGeometries = arg2;
			}
		}


		/// <summary>
		/// caching cleaner
		/// </summary>
		public override void ClearCache(int variant = 0)
		{
            // Cut caches are cleared before the base cache.
            foreach (GingivaCut lGingivaCut in GingivaCuts)
            {
                lGingivaCut.ClearCache();
            }

            base.ClearCache(variant);
		}
		#endregion

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Lets an "AbutmentFiles" change be handled here before the base class raises it.
			e.From("AbutmentFiles");

			base.OnPropertyChanged(e);
		}

		/// <summary>
		/// Returns a new, empty file item that has only a path. For "x/a.stl" with extension "stl"
		/// the path is "x/a_RalvirixProcessed.stl". The -1 removes the dot, so Extension must not
		/// include one.
		/// </summary>
		public static T ProcessedFile<T>(T pFile)
			where T : FileMeta, new()
		{
			if (pFile == null)
				return null;

			string lPath = pFile.Path.Substring(0, pFile.Path.Length - pFile.Extension.Length - 1) + "_RalvirixProcessed.stl";
			T ret =  new T();

			ret.Path = lPath;
			return ret;
		}
    }

    /// <summary>
    /// Per-jaw flags: index 0 and 1, one for each jaw side.
    /// </summary>
    public class OrderReport 
	{
		public bool[] HasScan = new bool[] { false, false };
		public bool[] HasAdditionalScan = new bool[] { false, false };
        public List<TeethHolderBase> Prints = new List<TeethHolderBase>();

		/// <summary>
		/// Counts set flags, from 0 to 2.
		/// </summary>
		public int UsableScanCount { get => (HasScan[0] ? 1 : 0) +  (HasScan[1] ? 1 : 0); }
		public int AdditionalScanCount { get => (HasAdditionalScan[0] ? 1 : 0) + (HasAdditionalScan[1] ? 1 : 0); }
	}
}
