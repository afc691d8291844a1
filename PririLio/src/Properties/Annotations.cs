using System;

// ReSharper disable CheckNamespace
namespace PririLio.Properties
{
    /// <summary>
    /// Marks the method that raises PropertyChanged for the property it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }

    /// <summary>
    /// Conditions an assertion method can check on its argument.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }

    /// <summary>
    /// Describes usage of the constructor or method.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default marks a member as read, assigned and built with a fixed constructor signature (1
        /// | 2 | 4 = 7).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Describes the target of the implicit use explanation.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        /// <summary>Members of the type marked with the attribute are considered used</summary>
        Members = 2,
        /// <summary>
        /// Combination covering the marked type and all its members (1 | 2 = 3).
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Flags describing how a method uses a collection; values combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Includes ModifyExistingContent, so 2 | 4 = 6 means content can be both changed and
        /// added.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
