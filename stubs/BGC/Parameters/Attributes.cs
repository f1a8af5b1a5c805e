// Toolkit replacement (BGC.Parameters): the attributes that describe a property group to the
// settings system. Each field display attribute carries the default of the property whose
// DisplayInputField has the same name.
using System;

namespace BGC.Parameters
{
    public enum ChoiceRenderingModifier
    {
        None,
        Controlled
    }

    public enum GenerationPhase
    {
        Task,
        Block,
        Trial,
        Sequential
    }

    /// <summary>
    /// A choice of an enum dropdown: the value stored and the name shown.
    /// </summary>
    public class ValueNamePair
    {
        public int Value { get; }
        public string Name { get; }

        public ValueNamePair(int value, string name)
        {
            Value = value;
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PropertyChoiceTitleAttribute : Attribute
    {
        /// <summary>
        /// The title, serialization string and rendering modifier are dropped in this stub, while
        /// the toolkit's attribute keeps them, so nothing here can read a choice's title back.
        /// </summary>
        public PropertyChoiceTitleAttribute(string title, string serializationString = "", ChoiceRenderingModifier renderingModifier = ChoiceRenderingModifier.None) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyGroupTitleAttribute : Attribute
    {
        public PropertyGroupTitleAttribute(string title) { }
    }

    /// <summary>
    /// The types the settings offer for an interface-typed property; the first is its default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AppendSelectionAttribute : Attribute
    {
        public Type[] Types { get; }

        public AppendSelectionAttribute(params Type[] types) => Types = types;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DisplayInputFieldAttribute : Attribute
    {
        public string FieldName { get; }

        public DisplayInputFieldAttribute(string fieldName) => FieldName = fieldName;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class FieldDisplayAttribute : Attribute
    {
        public string FieldName { get; }
        public object DefaultValue { get; }

        /// <summary>
        /// The display title is not stored in this stub, unlike the toolkit, where it is the
        /// field's label in the settings menu; only the field name and default are kept.
        /// </summary>
        protected FieldDisplayAttribute(string fieldName, string displayTitle, object defaultValue)
        {
            FieldName = fieldName;
            DefaultValue = defaultValue;
        }
    }

    /// <summary>
    /// A dropdown whose choices are the pairs that the group's static method of that name returns.
    /// </summary>
    public sealed class EnumDropdownDisplayAttribute : FieldDisplayAttribute
    {
        public string ChoiceListMethodName { get; }

        public EnumDropdownDisplayAttribute(string fieldName, string displayTitle, int initialValue, string choiceListMethodName)
            : base(fieldName, displayTitle, initialValue) => ChoiceListMethodName = choiceListMethodName;
    }

    public sealed class BoolDisplayAttribute : FieldDisplayAttribute
    {
        public BoolDisplayAttribute(string fieldName, string displayTitle, bool initialValue)
            : base(fieldName, displayTitle, initialValue) { }
    }

    public sealed class IntFieldDisplayAttribute : FieldDisplayAttribute
    {
        public int Minimum { get; }
        public int Maximum { get; }

        /// <summary>
        /// The postfix is ignored here, just as the display title is.
        /// </summary>
        public IntFieldDisplayAttribute(string fieldName, string displayTitle, int initialValue, int minimum, int maximum, string postfix)
            : base(fieldName, displayTitle, initialValue)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public sealed class DoubleFieldDisplayAttribute : FieldDisplayAttribute
    {
        public double Minimum { get; }
        public double Maximum { get; }

        public DoubleFieldDisplayAttribute(string fieldName, string displayTitle, double initialValue, double minimum, double maximum, string postfix)
            : base(fieldName, displayTitle, initialValue)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public sealed class StringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public StringFieldDisplayAttribute(string fieldName, string displayTitle, string initialValue)
            : base(fieldName, displayTitle, initialValue) { }
    }

    public sealed class MultiLineStringFieldDisplayAttribute : FieldDisplayAttribute
    {
        public MultiLineStringFieldDisplayAttribute(string fieldName, string displayTitle, string initialValue)
            : base(fieldName, displayTitle, initialValue) { }
    }
}
