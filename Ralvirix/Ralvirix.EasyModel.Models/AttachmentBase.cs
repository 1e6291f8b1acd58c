/*
 * Abstract base for objects attached to a jaw mesh. Geometry is built lazily on the first read of
 * Physical and exposed for display through Agent. It is dropped whenever HasGeometries turns
 * false. Subclasses supply GeneratePhysical, clear their own derived meshes in InvalidateCaches,
 * and can replace the target mesh in AttachPre and AttachPost.
 */
using HelixToolkit.SharpDX.Core;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using At2MeshDllWrapper;
using at2.DotNet;
using Ralvirix.EasyModel.Models.Operations;

namespace Ralvirix.EasyModel.Models
{
    [DataContract]
    public abstract class AttachmentBase : PhysicalObjectBase, IHaveGeometries
    {
        public override void ClearCache(int variant = 0)
        {
        }

        public override MeshGeometry3D Agent => Physical?.Geometry;

        public virtual PhysicalGeometry Physical
        {
            get
            {
                // Geometry is generated only while the field is null; if generation throws, the
                // error is reported and null is returned, so the next read tries again.
                if (_Physical == null)
                {
                    try
                    {
                        _Physical = GeneratePhysical();
                    }
                    catch (Exception e)
                    {
                        e.DealMessageError();
                    }
                }

                return _Physical;
            }
            set
            {
                // Clearing the geometry first clears subclass caches, so the next read rebuilds
                // everything from the current parameters.
                if (value == null) InvalidateCaches();
                SetProperty(ref _Physical, value);
            }
        }

        protected virtual void InvalidateCaches()
        {
        }


        protected virtual PhysicalGeometry GeneratePhysical() => default;

        public virtual void AttachPre(ref MeshHandle to)
        {
        }

        public virtual void AttachPost(ref MeshHandle to)
        {
        }

        public virtual bool CanChangePose { get; } = true;
        public virtual bool CanChangePositionY { get; } = true;
        public virtual bool CanChangeRotationY { get; } = true;
        private bool _HasGeometries;

        public bool HasGeometries
        {
            get => _HasGeometries;
            set
            {
                // InJaw.Require runs before the flag is stored, and the change callback then lets
                // subclasses react.
                InJaw.Require(nameof(InJaw));
                SetProperty(ref _HasGeometries, value, HasGeometriesChanged);
            }
        }

        protected virtual void HasGeometriesChanged(bool arg1, bool arg2)
        {
        }

        protected PhysicalGeometry _Physical;

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.From(nameof(HasGeometries)))
            {
                if (!HasGeometries)
                {
                    Physical = null;
                }
            }

            if (args.From(nameof(Physical)))
            {
                // Agent reads from Physical, so its listeners are told whenever Physical changes.
                RaisePropertyChanged(nameof(Agent));
            }
        }
    }
}
