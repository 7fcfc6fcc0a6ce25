/*
 * Describes autofunctions: a description with class name, owner and type, and a definition that
 * joins such a description to selection flags and, by nullable Guid, to a reduced area and a
 * selected tiles list.
 */
using System;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces.Autofunctions
{
    public interface IAutofunctionDescription
    {
        string ClassName { get; set; }
        string Description { get; set; }
        string Name { get; set; }
        string Owner { get; set; }
        /// <summary>
        /// Takes an AutofunctionType, whose only member is None.
        /// </summary>
        AutofunctionType Type { get; set; }
        void CopyFrom(IAutofunctionDescription other);
    }

    public interface IAutofunctionDefinitionNoExtDep
    {
        IAutofunctionDescription AutofunctionDescription { get; set; }
        bool AlignSelected { get; set; }
        bool BriefSelected { get; set; }
        bool LocalSelected { get; set; }
        string Name { get; set; }
        Guid? ReducedAreaGuid { get; set; }
        bool OnceSelected { get; set; }
        Guid? SelectedTilesListGuid { get; set; }
        void NotifyChanged();
        bool IsTheSame(IAutofunctionDefinitionNoExtDep otherAfDefinition);
    }
}
