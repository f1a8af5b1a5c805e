// Toolkit replacement (BGC.Parameters): property groups as the settings system makes them. A new
// group holds the defaults its attributes give, and a new instance of the first AppendSelection
// type in each interface-typed property; it serializes itself and hands generation phases on to
// its child groups.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LightJson;

namespace BGC.Parameters
{
    public abstract class PropertyGroup
    {
        protected PropertyGroup()
        {
            // Base classes first, so that an attribute on a derived class has the last word.
            foreach (FieldDisplayAttribute display in Displays())
            {
                PropertyInfo property = Field(display.FieldName);
                property?.SetValue(this, ToType(display.DefaultValue, property.PropertyType));
            }
            foreach (PropertyInfo property in Choices())
            {
                property.SetValue(this, Activator.CreateInstance(property.GetCustomAttribute<AppendSelectionAttribute>().Types[0]));
            }
        }

        /// <summary>
        /// Hands the phase on to the child groups.
        /// </summary>
        public virtual void InitiatePhase(GenerationPhase phase)
        {
            foreach (PropertyGroup child in Choices().Select(p => p.GetValue(this)).OfType<PropertyGroup>())
            {
                child.InitiatePhase(phase);
            }
        }

        /// <summary>
        /// The group's type and fields, and each chosen child group under its property's name.
        /// </summary>
        public JsonObject Serialize()
        {
            var json = new JsonObject { { "Type", GetType().Name } };
            foreach (PropertyInfo property in GetType().GetProperties().Where(p => p.IsDefined(typeof(DisplayInputFieldAttribute))))
            {
                json.Add(property.GetCustomAttribute<DisplayInputFieldAttribute>().FieldName, ToJson(property.GetValue(this)));
            }
            foreach (PropertyInfo property in Choices())
            {
                json.Add(property.Name, (property.GetValue(this) as PropertyGroup)?.Serialize());
            }
            return json;
        }

        /// <summary>
        /// Puts a new instance of the choice, with its defaults, in the property; false when the
        /// property does not offer that type.
        /// </summary>
        public bool Choose(string propertyName, Type choice)
        {
            PropertyInfo property = Choices().FirstOrDefault(p => p.Name == propertyName);
            if (property == null || !property.GetCustomAttribute<AppendSelectionAttribute>().Types.Contains(choice))
            {
                return false;
            }
            property.SetValue(this, Activator.CreateInstance(choice));
            return true;
        }

        /// <summary>
        /// Sets the field from its text, as the settings menu does. False, and the field keeps its
        /// value, when there is no such field, or when the text does not read as the field's type
        /// (an enum by name or number), lies outside its attribute's range or is not one of the
        /// pairs that its dropdown's choice-list method returns (where the group has no method of
        /// that name, not one of the enum's values).
        /// </summary>
        public bool SetField(string fieldName, string text)
        {
            PropertyInfo property = Field(fieldName);
            FieldDisplayAttribute display = Displays().LastOrDefault(d => d.FieldName == fieldName);
            if (property == null || !TryRead(text, property.PropertyType, out object value) || !Allows(display, value))
            {
                return false;
            }
            property.SetValue(this, value);
            return true;
        }

        public bool HasField(string fieldName) => Field(fieldName) != null;

        private bool Allows(FieldDisplayAttribute display, object value)
        {
            switch (display)
            {
                case IntFieldDisplayAttribute range:
                    return Convert.ToInt32(value) >= range.Minimum && Convert.ToInt32(value) <= range.Maximum;
                case DoubleFieldDisplayAttribute range:
                    return Convert.ToDouble(value) >= range.Minimum && Convert.ToDouble(value) <= range.Maximum;
                case EnumDropdownDisplayAttribute dropdown:
                    MethodInfo choices = GetType().GetMethod(dropdown.ChoiceListMethodName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    return choices == null ? Enum.IsDefined(value.GetType(), value)
                        : ((IEnumerable<ValueNamePair>)choices.Invoke(null, null)).Any(pair => pair.Value == Convert.ToInt32(value));
                default:
                    return true;
            }
        }

        private static bool TryRead(string text, Type type, out object value)
        {
            try
            {
                value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                value = null;
                return false;
            }
        }

        private IEnumerable<Type> Lineage()
        {
            var types = new List<Type>();
            for (Type type = GetType(); type != typeof(PropertyGroup); type = type.BaseType)
            {
                types.Insert(0, type);
            }
            return types;
        }

        /// <summary>
        /// The field display attributes of the group, base classes first.
        /// </summary>
        private IEnumerable<FieldDisplayAttribute> Displays() => Lineage().SelectMany(t => t.GetCustomAttributes<FieldDisplayAttribute>(false));

        private PropertyInfo Field(string fieldName) => GetType().GetProperties()
            .FirstOrDefault(p => p.GetCustomAttribute<DisplayInputFieldAttribute>()?.FieldName == fieldName);

        private IEnumerable<PropertyInfo> Choices() => GetType().GetProperties().Where(p => p.IsDefined(typeof(AppendSelectionAttribute)));

        private static object ToType(object value, Type type) =>
            type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        private static JsonValue ToJson(object value)
        {
            switch (value)
            {
                case string s:
                    return s;
                case bool b:
                    return b;
                case Enum e:
                    return Convert.ToInt32(e);
                default:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public abstract class CommonPropertyGroup : PropertyGroup { }

    public abstract class StimulusPropertyGroup : PropertyGroup { }

    public abstract class RandomizingStimulusPropertyGroup : StimulusPropertyGroup
    {
        protected Random Randomizer { get; } = new Random();
    }
}
