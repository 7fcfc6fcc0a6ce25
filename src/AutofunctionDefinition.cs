/*
 * Holds one autofunction's flags, name, area and tile-list identifiers, description and settings,
 * all kept through SerializableBase's Get and Set. CopyFrom takes values from another definition
 * but keeps an existing description and settings object. IsTheSame judges identity by the
 * description's class name, name and type alone.
 */
namespace Plugin.SEM.Model.Project
{
    using AutoFunctionLibrarySem.Interfaces.Settings;
    using Plugin.SEM.Infrastructure.Shared;
    using Plugin.SEM.Interfaces;
    using Plugin.SEM.Interfaces.Autofunctions;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(
        Namespace = "http://schemas.datacontract.org/2004/07/Plugin.SEM.Autofunctions",
        IsReference = true)]
    public class AutofunctionDefinition : SerializableBase, IAutofunctionDefinition
    {
        public IAutofunctionDescription AutofunctionDescription { get => Get(); set => Set(value); }

        public ISettings Settings { get => Get(); set => Set(value); }
        public bool AlignSelected { get => Get(); set => Set(value); }
        public bool BriefSelected { get => Get(); set => Set(value); }
        public bool LocalSelected { get => Get(); set => Set(value); }
        public string Name { get => Get(); set => Set(value); }
        public Guid? ReducedAreaGuid { get => Get(); set => Set(value); }
        public bool OnceSelected { get => Get(); set => Set(value); }
        public Guid? SelectedTilesListGuid { get => Get(); set => Set(value); }

        /// <summary>
        /// CopyFrom changes Settings in place through Settings.CopyFrom, and the Settings setter
        /// does not run then, so this reports a change of Settings by name.
        /// </summary>
        public void NotifyChanged()
        {
            OnPropertyChanged("Settings");
        }

        public void CopyFrom(IAutofunctionDefinition otherAfDefinition, bool alsoReducedAreas)
        {
            AlignSelected = otherAfDefinition.AlignSelected;
            BriefSelected = otherAfDefinition.BriefSelected;
            LocalSelected = otherAfDefinition.LocalSelected;
            OnceSelected = otherAfDefinition.OnceSelected;
            SelectedTilesListGuid = otherAfDefinition.SelectedTilesListGuid;
            Name = otherAfDefinition.Name;

            if (alsoReducedAreas)
            {
                ReducedAreaGuid = otherAfDefinition.ReducedAreaGuid;
            }

            // An existing description is kept; only a missing one takes the other definition's
            // description.
            if (AutofunctionDescription == null)
            {
                AutofunctionDescription = otherAfDefinition.AutofunctionDescription;
            }

            // A missing settings object is made from the runtime type of the other's settings, so
            // Settings.CopyFrom gets a target of the matching type; the other definition's
            // Settings must not be null here.
            if (Settings == null)
            {
                Settings = GetNewInstance(otherAfDefinition.Settings.GetType());
            }

            Settings.CopyFrom(otherAfDefinition.Settings);
        }

        /// <summary>
        /// Activator.CreateInstance throws unless the type has a public parameterless constructor,
        /// and the cast throws unless the type implements ISettings.
        /// </summary>
        public ISettings GetNewInstance(Type type)
        {
            return (ISettings)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Description, Owner, the flags and the settings are ignored; both definitions must have a
        /// non-null description.
        /// </summary>
        public bool IsTheSame(IAutofunctionDefinitionNoExtDep otherAfDefinition)
        {
            return AutofunctionDescription.ClassName == otherAfDefinition.AutofunctionDescription.ClassName &&
                   AutofunctionDescription.Name == otherAfDefinition.AutofunctionDescription.Name &&
                   AutofunctionDescription.Type == otherAfDefinition.AutofunctionDescription.Type;
        }

        public bool IsTheSame(IAutofunctionDefinition otherAfDefinition)
        {
            // The cast selects the other overload instead of recursing into this one.
            return IsTheSame((IAutofunctionDefinitionNoExtDep)otherAfDefinition);
        }
    }
}
