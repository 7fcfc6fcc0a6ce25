/*
 * Stores the identifying text of an autofunction (class name, name, owner and description) and its
 * type. CopyFrom takes all five values from another description.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces.Autofunctions;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{

    [Serializable]
    [DataContract(
        Namespace = "http://schemas.datacontract.org/2004/07/Plugin.SEM.Autofunctions",
        IsReference = true)]
    public class AutofunctionDescription : SerializableBase, IAutofunctionDescription
    {
        /// <summary>
        /// ClassName, Name and Type are the values that AutofunctionDefinition.IsTheSame compares.
        /// </summary>
        public string ClassName { get => Get(); set => Set(value); }
        public string Description { get => Get(); set => Set(value); }
        public string Name { get => Get(); set => Set(value); }
        public string Owner { get => Get(); set => Set(value); }
        public Interfaces.Enums.AutofunctionType Type {get => Get() ; set => Set(value); }

        public void CopyFrom(IAutofunctionDescription other)
        {
            // A null source leaves all five values as they are instead of throwing.
            if (other != null)
            {
                ClassName = other.ClassName;
                Description = other.Description;
                Name = other.Name;
                Owner = other.Owner;
                Type = other.Type;
            }
        }
    }
}
