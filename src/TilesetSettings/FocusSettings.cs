using Rendario.Applications.Perseus.Base.Types;
using Maps.Common.Services;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project.TilesetSettings
{
    /// <inheritdoc cref="IFocusSettings" />
    [DataContract(IsReference = true)]
    [KnownType(typeof(Position))]
    [KnownType(typeof(Length))]
    [Serializable]
    public class FocusSettings : SerializableBase, IFocusSettings
    {
        /*
         * if MAPS project doesn't bring FocalReferencePlaneService, IFocalReferencePlaneService will be null
        */
        private IFocalReferencePlaneService focalReferencePlaneService => MapsServices.GetService<IFocalReferencePlaneService>();

        /// <inheritdoc cref="IFocusSettings.CurrentFocusStrategy" />
        public FocusStrategy CurrentFocusStrategy
        {
            get => Get<FocusStrategy>();
            set => Set(value);
        }

        /// <inheritdoc cref="IFocusSettings.UseFocalPlane" />
        public bool UseFocalPlane
        {
            get => Get<bool>();
            set => Set(value);
        }

        ///<inheritdoc cref="IFocusSettings.FixedFocusValue" />
        public Length FixedFocusValue
        {
            get => Get<Length>();
            set => Set(value);
        }

        ///<inheritdoc cref="IFocusSettings.FocusInterpolationData" />
        public IFocusInterpolationData FocusInterpolationData
        {
            get => Get<IFocusInterpolationData>();
            set => Set(value);
        }

        ///<inheritdoc cref="IFocusSettings.FixedFocusPosition" />
        public Position FixedFocusPosition
        {
            get => Get<Position>();
            set => Set(value);
        }

        ///<inheritdoc cref="IFocusSettings.FocusStackingData" />
        public IFocusStackingData FocusStackingData
        {
            get => Get<IFocusStackingData>();
            set => Set(value);
        }

        /// <summary>
        /// know whether reference plane is available on current MAPS project
        /// </summary>
        public bool FocalPlaneAvailable => focalReferencePlaneService?.IsReferencePlaneSet ?? false;

        /// <inheritdoc cref="IFocusSettings.CopyFrom" />
        public void CopyFrom(IFocusSettings focusSettings)
        {
            // A null source leaves every property unchanged.
            if (focusSettings != null)
            {
                CurrentFocusStrategy = focusSettings.CurrentFocusStrategy;
                UseFocalPlane = focusSettings.UseFocalPlane;
                FixedFocusValue = focusSettings.FixedFocusValue;
                // Copies into the existing FocusInterpolationData instance instead of replacing
                // it, so the property-changed subscription on that object stays valid; the source
                // must have non-null data here.
                this.FocusInterpolationData.CopyFrom(focusSettings.FocusInterpolationData);
                FixedFocusPosition = focusSettings.FixedFocusPosition;
                // Copies into the existing FocusStackingData instance, keeping the same object
                // reference that AttachEvents subscribes to.
                this.FocusStackingData.CopyFrom(focusSettings.FocusStackingData);

                // Re-subscribes the nested data objects; AttachEvents removes each handler before
                // adding it, so repeated calls never double the notifications.
                AttachEvents();
            }
        }

        /// <summary>
        /// Resets all Properties to Default Values.
        /// </summary>
        public void Clear()
        {
            Initialize();
        }

        /// <summary>
        /// Default Constructor which attaches events for property changes and initializes defaults.
        /// </summary>
        public FocusSettings()
        {
            // The service lookup can return null when the project has no reference-plane service;
            // then FocalPlaneAvailable stays false and never raises a change.
            if (focalReferencePlaneService != null)
            {
                focalReferencePlaneService.IsReferencePlaneSetChanged += FocalReferencePlaneService_IsReferencePlaneSetChanged;
            }
            // Initialize runs after the subscription, so a new instance always starts with
            // non-null nested data and attached handlers.
            Initialize();
        }

        /// <summary>
        /// event handler to mirror the property IsReferencePlaneSet to the property FocalPlaneAvailable
        /// </summary>
        private void FocalReferencePlaneService_IsReferencePlaneSetChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(FocalPlaneAvailable));
        }

        /// <summary>
        /// Called last before the deserialization Process. Clears all properties and sets default values.
        /// </summary>
        /// <param name="context">Streaming Context.</param>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            // Clear recreates the nested data objects before the serializer fills members, so
            // properties absent from the stream keep their defaults.
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Called after the Deserialization Process. Attaches all necessary events.
        /// </summary>
        /// <param name="context">Streaming Context.</param>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Deserialization can replace the nested objects without passing through the property
            // setters, so handlers are attached again once the graph is complete. It runs no
            // constructor either, so the reference-plane service is subscribed here as well.
            AttachEvents();
            if (focalReferencePlaneService != null)
            {
                focalReferencePlaneService.IsReferencePlaneSetChanged += FocalReferencePlaneService_IsReferencePlaneSetChanged;
            }
        }

        /// <summary>
        /// Initializes all properties with their default values.
        /// </summary>
        private void Initialize()
        {
            FixedFocusPosition = new Position();
            UseFocalPlane = false;
            CurrentFocusStrategy = FocusStrategy.Finefocus;
            FixedFocusValue = Length.Empty;
            // New instances replace any earlier ones; AttachEvents then subscribes to these new
            // objects, while handlers on the old ones are not removed here.
            FocusInterpolationData = new FocusInterpolationData();
            FocusStackingData = new FocusStackingData();

            AttachEvents();
        }

        /// <summary>
        /// Helper method to attach events.
        /// </summary>
        private void AttachEvents()
        {
            // EXECPTION TO THE RULE: Handling INotifyPropertyChanged of its 
            // properties is absolute necessary here, 
            // because we have non serialized Properties, which are not referenced by a public own property
            // and therefore this properties are not contained within Set and Get methods (SerializableBase)
            // so the OnPropertyChanged on TilesetAcqPilar is not invoked.
            ((INotifyPropertyChanged)FocusInterpolationData).PropertyChanged -= params_PropertyChanged;
            ((INotifyPropertyChanged)FocusInterpolationData).PropertyChanged += params_PropertyChanged;
            ((INotifyPropertyChanged)FocusStackingData).PropertyChanged -= params_PropertyChanged;
            ((INotifyPropertyChanged)FocusStackingData).PropertyChanged += params_PropertyChanged;
        }

        /// <summary>
        /// Helper Method to get [ParentNamespace].[PropertyName] and invoke OnPropertyChanged.
        /// </summary>
        private void params_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Lookup uses the exact runtime type, so a subclass of a listed type falls through to
            // the unprefixed branch.
            Type type = sender.GetType();
            // Only senders whose type is listed in nameOfProperty get the prefixed name; other
            // senders forward their property name unchanged.
            if (nameOfProperty.ContainsKey(type))
            {
                // Equals a call from (e.g.):
                // FocusStackingData_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FocusStackingData.[PropertyName]"))

                OnPropertyChanged(nameOfProperty[type] + "." + e.PropertyName); // special handling, if params (like FocusStackingData) have changed
                // Raises the prefixed name, e.g. "FocusStackingData.SomeProperty", and then the
                // bare property name, so listeners bound to the whole object also refresh.
                OnPropertyChanged(nameOfProperty[type]);
                return;
            }
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Residual definition in order to get the right namespace and property name to propagate
        /// during params_PropertyChanged. We need this method as workaround because we have no explicit properties
        /// </summary>
        private readonly static Dictionary<Type, string> nameOfProperty = new Dictionary<Type, string>
        {
            { typeof(FocusInterpolationData), nameof(FocusInterpolationData) },
            { typeof(FocusStackingData), nameof(FocusStackingData) },
        };
    }
}
