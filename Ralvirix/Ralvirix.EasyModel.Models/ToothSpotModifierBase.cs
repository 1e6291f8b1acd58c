namespace Ralvirix.EasyModel.Models
{
    using System.Runtime.Serialization;
    using at2.DotNet;
    using Ralvirix.Environment.Models;
    using Ralvirix.Models;
    /// <summary>Modifier which can transform a jaw bone</summary>
    [DataContract]
    public abstract class ToothSpotModifierBase : PhysicalObjectBase, ICombinableWithJawBoneInOrder
    {
        /// <summary>Deep cloning method</summary>
        public abstract ToothSpotModifierBase Clone();

        /// <summary>Assuming that the materials will need to be updated, we support that here.</summary>
        public IHasDentalModelMaterials Materials
        {
            get;set;
        }

        /// <summary>A modifier should only ever be attached to one model (bone) and one spot. I.e. You cannot place the same implant in 8 places</summary>
        [DataMember(Name ="spot")]
        public ToothSpot Spot
        {
            get { return _Spot; }
            set { SetProperty(ref _Spot, value, OnSpotChanged); }
        }
        private ToothSpot _Spot;

        /// <summary>
        /// Moves the property subscription from the old spot to the new one, so renaming a detached
        /// spot no longer affects this modifier.
        /// </summary>
        private void OnSpotChanged(ToothSpot arg1, ToothSpot arg2)
        {
            arg1?.Unsubscribe(OnSpotObKeyPropertyChanged);
            arg2?.Subscribe(OnSpotObKeyPropertyChanged, true);
        }
        private void OnSpotObKeyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the spot's Name can change its jaw id. A null spot gives -1.
            if (e.From(nameof(Spot.Name)))
            {
                JawBoneTypeId = Spot?.JawBoneTypeId ?? -1;
            }
        }

        /// <summary>Merges this modifier into a given mesh. This will generally remove something from the mesh, as it gets ready for a Removable or StandardGeometry piece to be added.</summary>
        public abstract void CombineWith(ref At2MeshDllWrapper.MeshHandle currentResult, JawBone p, OrderPrintCreatable order);
    }
}
