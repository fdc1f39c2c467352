// Stand-in for the host parameters manager's attribute interfaces (ParametersManager.Valorizations.Attributes):
// IAttribute, IExtendedAttribute, IEnumAttribute and the value-changed delegate.
namespace ParametersManager.Valorizations.Attributes
{
    /// <summary>
    /// Handler of the ValueChanged event of an attribute: sender is the object given to ChangeFrom/ChangeFromString.
    /// </summary>
    public delegate void IAttributeValueChangedHandler(object sender, IAttribute attribute);

    /// <summary>
    /// A typed value of a parameters model, with a text form and a change notification.
    /// </summary>
    public interface IAttribute : IElement
    {
        /// <summary>Raised after the value changed (not when set to the value it already has).</summary>
        event IAttributeValueChangedHandler ValueChanged;

        /// <summary>Element holding the attribute: configuration, parameter, group or (for a property) attribute.</summary>
        IElement Parent { get; }

        /// <summary>Text form of the value (invariant culture; enums give the value name; lists "{a,b}").</summary>
        string AsString();

        /// <summary>Value read as a boolean ("true", "yes", "on" or a non-zero number).</summary>
        bool AsBoolean();

        /// <summary>Value as shown to a user (enums give the label of the value).</summary>
        string AsDisplayedValue();

        /// <summary>Changes the value from its text form; "" resets a non-string attribute to its default value.</summary>
        void ChangeFromString(object sender, string value);

        /// <summary>Changes the value from an object (converted to the attribute's type, strings parsed).</summary>
        void ChangeFrom(object sender, object value);
    }

    /// <summary>
    /// An attribute with named properties, themselves attributes (e.g. "Enable", "editing").
    /// </summary>
    public interface IExtendedAttribute : IAttribute
    {
        /// <summary>The property of that id, or null.</summary>
        IAttribute GetProperty(string propertyId);
    }

    /// <summary>
    /// An attribute whose values are named (enumeration).
    /// </summary>
    public interface IEnumAttribute : IExtendedAttribute
    {
        /// <summary>True while ValueChanged is raised because a label changed, not the value.</summary>
        bool IsDisplayedValueChanged { get; }
    }
}
