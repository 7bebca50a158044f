using System;

namespace GalroVex.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7 (Access, Assign and InstantiatedWithFixedConstructorSignature);
        /// InstantiatedNoFixedConstructorSignature is not part of it and must be given explicitly.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Indicates implicit assignment or instantiation of the type marked with attribute
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered to be used implicitly for marked
    /// entity: types or members.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default covers only the marked entity itself; members need Members or WithMembers.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members</summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Not a flags enum: values run from 0 (IS_TRUE) to 3, so they must not be combined.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that a value is true
        /// </summary>
        IS_TRUE,

        /// <summary>
        /// Indicates that a value is false
        /// </summary>
        IS_FALSE,

        /// <summary>
        /// Indicates that a value is null
        /// </summary>
        IS_NULL,

        /// <summary>
        /// Indicates that a value is not null
        /// </summary>
        IS_NOT_NULL
    }

    /// <summary>
    /// UpdatedContent is 6 (2 | 4), so it always includes ModifyExistingContent; test bit 4 to
    /// detect adding.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Method does not use or modify content of the collection
        /// </summary>
        None = 0,

        /// <summary>
        /// Method only reads content of the collection but does not modify it
        /// </summary>
        Read = 1,

        /// <summary>
        /// Method can change content of the collection but does not add new elements
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Method can add new elements to the collection
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
