namespace Ralvirix.EasyModel.Models
{
    using Ralvirix.Environment.Models;
    using En = Localization.Strings;
    using HelixToolkit;
    using Ralvirix.Models;

    /// <summary>Base class for objects holding teeth, their modifiers and gingivas</summary>
    public abstract class TeethHolderBase : PhysicalObjectBase
    {
        /// <summary>Additional property which stores the first jaw which already has been sent to print.</summary>
        public bool IsFirst;

        /// <summary>Additional property which stores whether the jaw modifier has been sent to duplicate print.</summary>
        public bool IsDuplicate;

        /// <summary>Additional property which stores whether the jaw modifier has been sent to an overriden duplicate print.</summary>
        public bool IsOverridden;

        /// <summary>Counts the gingivas</summary>
        public abstract int _CountGingivas();

        /// <summary>Counts the modifiers of the given type</summary>
        public abstract int _CountModifiers<ModifierType>() where ModifierType : ToothSpotModifierBase;


        /// <summary>Whether or not this holder is currently active</summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value, OnIsEnabledChanged); }
        }
        private bool _IsEnabled;

        /// <summary>Override in derived classes to allow native handling of some items when changed</summary>
        protected virtual void OnIsEnabledChanged() { }

        /// <summary>Number of stump and neighbouring modifiers</summary>
        public int StumpOrNeighbouringCount
        {
            get { return ModifierCount<Stump>() + ModifierCount<Neighbouring>(); }
        }

        /// <summary>Whether any implant, stump or neighbouring modifier is present</summary>
        public bool IsTeethModified
        {
            get
            {
                return ModifierCount<Implant>() > 0 ||
                    StumpOrNeighbouringCount > 0;
            }
        }

        /// <summary>Whether any gingiva is present</summary>
        public bool IsGingivaModified
        {
            get { return GingivaCount() > 0; }
        }

        /// <summary>Determines the print job</summary>
        public static Job DeterminePrintJob(TeethHolderBase p, bool full)
        {
            // Duplicate prints ignore all modifiers. Only the overridden flag and full pick the
            // code.
            if (p.IsDuplicate)
            {
                string dupliJob;
                if (p.IsOverridden)
                {
                    dupliJob = full ? "200 221" : "200 220"; // volumen oder flächege kauft
                }
                else
                {
                    dupliJob = full ? "200 211" : "200 210"; // volumen oder flächege kauft
                }
                return new Job() { Name = dupliJob };
            }

            string modMatch = full ? "200 002" : "200 000";
            string matchSpo = full ? "200 208" : "200 205";
            string implSpo = full ? "200 203" : "200 201";

            // With no modifiers, the first jaw gets modMatch and any later jaw gets matchSpo.
            if (!p.IsTeethModified)
            {
                if (p.IsFirst)
                {
                    return new Job() { Name = modMatch };
                }
                else
                {
                    return new Job() { Name = matchSpo };
                }
            }
            else // is modified
            {
                // Any implant takes precedence over stumps or neighbouring modifiers.
                if (p.ModifierCount<Implant>() >= 1)
                {
                    return new Job() { Name = implSpo };
                }
                else
                {
                    return new Job() { Name = modMatch };
                }
            }
        }

        /// <summary>Job name for the design part, if any</summary>
        public Job JobDesign
        {
            get
            {
                int modCount = ModifierCount<ToothSpotModifierBase>();
                // Counts every modifier type together. Up to 4 gives "200 200"; 5 or more gives
                // "200 250".
                if (modCount <= 4)
                {
                    return new Job() { Name = "200 200" };
                }
                else
                {
                    return new Job() { Name = "200 250" };
                }
            }
        }

        protected override void JawBoneTypeIdChanged(int arg1, int arg2)
        {
            base.JawBoneTypeIdChanged(arg1, arg2);
            // arg2 is the new id: 0 names the holder as maxilla and 1 as mandible. Any other id
            // leaves Name unchanged.
            switch (arg2)
            {
                case 0:
                    Name = En.Catalogue_ScanType_Maxilla;
                    break;
                case 1:
                    Name = En.Catalogue_ScanType_Mandible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts modifiers of a certain type. If this TeethHolder is lockedout,
        /// there will be no modifiers to count
        /// </summary>
        public int ModifierCount<ModifierType>() where ModifierType : ToothSpotModifierBase
        {
            // A disabled holder reports zero. This means IsTeethModified, JobDesign and
            // DeterminePrintJob treat it as unmodified.
            if (!IsEnabled)
            {
                return 0;
            }
            else
            {
                return _CountModifiers<ModifierType>();
            }
        }
        /// <summary>
        /// Counts gingivas. If this TeethHolder is lockedout,
        /// there will be no gingivas to count
        /// </summary>
        public int GingivaCount()
        {
            // A disabled holder reports zero, so IsGingivaModified is then false.
            if (!IsEnabled)
            {
                return 0;
            }
            else
            {
                return _CountGingivas();
            }
        }
    }
}
