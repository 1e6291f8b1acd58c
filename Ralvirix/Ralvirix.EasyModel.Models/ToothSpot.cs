namespace Ralvirix.EasyModel.Models
{
    using System.Runtime.Serialization;
    using Ralvirix.Environment.Models;
    using En = Localization.Strings;
    using g3;
    using Ralvirix.Environment.HelixExtensions;
    using SharpDX;
    using HelixToolkit.SharpDX.Core;

    /// <summary>
    /// The clickable part of the crown. Contains only marginal information about the tooth type by the tooth number. <br/>
    /// Contains a Modifier which typically contains all the destructive editing operations on the StandardGeometry underlying implants etc.
    /// </summary>
    [DataContract]
    public class ToothSpot : NamedBase
    {
        /// <summary>
        /// Whether or not the lid of a removable insert will cut the jaw open. It typically only cuts in this spot.
        /// </summary>
        [DataMember(Name = "gingiva-cut")]
        public bool CutGingiva
        {
            get { return _CutGingiva; }
            set { SetProperty(ref _CutGingiva, value); }
        }
        private bool _CutGingiva;

        /// <summary>
        /// Something like an implant, a removable crown, a missing tooth indicator.
        /// </summary>
        [DataMember(Name = "modifier")]
        public ToothSpotModifierBase Modifier
        {
            get { return _Modifier; }
            set { SetProperty(ref _Modifier, value); }
        }
        private ToothSpotModifierBase _Modifier;

        /// <summary>
        /// -1 means there is no name. A name starting with '1' or '2' gives 0, and any other first
        /// character gives 1. This matches the 0 = maxilla, 1 = mandible cases in TeethHolderBase.
        /// </summary>
        public int JawBoneTypeId
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return -1;
                }
                // there are implants with more than one tooth number. We don't care. They are all at the same height.
                if (Name[0] == '1' || Name[0] == '2')
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

    }
}
