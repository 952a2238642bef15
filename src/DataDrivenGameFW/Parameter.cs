/*
 * Describes named, typed parameters read from XML and the runtime values that hold them. A
 * Parameter takes its type from the element's tag name and its default from an Initial attribute,
 * with Min and Max set only for Float. ParameterCollection gathers inherited parameters first and
 * then the element's own Parameters children, keyed by name. ParameterInstance keeps a value that
 * every assignment checks against its definition's default: floats are clamped, and object lists
 * are built or reset.
 */
using DataDrivenGameFW;
using Microsoft.Xna.Framework;

namespace DataDrivenGameFW
{

    /// <summary>
    /// Min and Max stay null except for Float definitions or values passed to the four-argument
    /// constructor, which leaves Type null.
    /// </summary>
    public class Parameter
    {
        public string Name;
        public object Value;
        public object Min;
        public object Max;
        public string Type;

        public Parameter(string name, object value, object min, object max)
        {
            Name = name;
            Value = value;
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The tag name selects the case; an unrecognised tag sets only Name and Type and leaves
        /// Value null. Integer uses int.Parse with the current culture, while Float uses the
        /// invariant culture, so "1.5" parses as a float whatever the locale.
        /// </summary>
        public Parameter(System.Xml.XmlElement element)
        {
            string name = element.GetAttribute("Name");
            string type = element.Name;

            this.Name = name;
            this.Type = type;

            switch (type)
            {
                case "Integer":
                    if (element.HasAttribute("Initial"))
                        Value = int.Parse(element.GetAttribute("Initial"));
                    else
                        Value = 0;

                    break;

                case "Vector":
                    if (element.HasAttribute("Initial"))
                        Value = Command.ParseVector2(element.GetAttribute("Initial"));
                    else
                        Value = Vector2.Zero;

                    break;

                case "Vector4":
                    if (element.HasAttribute("Initial"))
                        Value = Command.ParseVector4(element.GetAttribute("Initial"));
                    else
                        Value = Vector4.Zero;

                    break;

                case "Float":
                    if (element.HasAttribute("Initial"))
                        Value = float.Parse(element.GetAttribute("Initial"), System.Globalization.CultureInfo.InvariantCulture);
                    else
                        Value = 0.0f;

                    // Missing bounds default to the whole float range, so the clamp in
                    // ParameterInstance leaves such values unchanged.
                    if (element.HasAttribute("Min"))
                        Min = float.Parse(element.GetAttribute("Min"), System.Globalization.CultureInfo.InvariantCulture);
                    else
                        Min = float.MinValue;

                    if (element.HasAttribute("Max"))
                        Max = float.Parse(element.GetAttribute("Max"), System.Globalization.CultureInfo.InvariantCulture);
                    else
                        Max = float.MaxValue;

                    break;

                // Only the element type name and count are stored here; ParameterInstance creates
                // the actual instances.
                case "Objects":
                    ObjectArrayDefinition arr = new ObjectArrayDefinition();
                    arr.TypeName = element.GetAttribute("TypeName");
                    arr.Count = int.Parse(element.GetAttribute("Count"));

                    Value = arr;
                    break;

                case "Object":
                    Value = null;
                    break;
            }

        }
    }

    public class ParameterCollection : System.Collections.Generic.Dictionary<string, Parameter>
    {
        public ParameterCollection() { }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, so a child parameter cannot share a name with
        /// an inherited one or with a sibling.
        /// </summary>
        public ParameterCollection(System.Xml.XmlElement element, System.Collections.Generic.List<Parameter> baseParameters)
        {
            //Defaults, and we want ancestors to appear first
            foreach (Parameter p in baseParameters)
            {
                Add(p.Name, p);
            }

            System.Xml.XmlNodeList nodes = element.SelectNodes("Parameters/*");
            foreach (System.Xml.XmlElement node in nodes)
            {
                Parameter p = new Parameter(node);
                if (p != null)
                {
                    Add(p.Name, p);
                }
            }

        }
    }

    /// <summary>
    /// The constructor calls Reset, so Value starts as a checked copy of the definition's default.
    /// </summary>
    public class ParameterInstance
    {
        private object value;
        private Parameter definition;

        public ParameterInstance(Parameter definition)
        {
            this.definition = definition;
            Reset();
        }

        public void Reset()
        {
            AssignCopy(definition.Value);
        }

        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                AssignCopy(value);
            }
        }

        /// <summary>
        /// Compatibility is judged by the runtime type of definition.Value, not by the Type string.
        /// For example, a Float with Min 0 and Max 1 stores 1 when given 2.5f, but giving it an int
        /// misses every typed branch, finds the current value non-null, and throws
        /// ArgumentException.
        /// </summary>
        private void AssignCopy(object obj)
        {
            if (definition.Value is float && obj is float)
            {
                this.value = MathHelper.Clamp((float)obj, (float)definition.Min, (float)definition.Max);
            }
            else if (definition.Value is int && obj is int)
            {
                this.value = (int)obj;
            }
            else if (definition.Value is Vector2 && obj is Vector2)
            {
                this.value = (Vector2)obj;
            }
            else if (definition.Value is Vector4 && obj is Vector4)
            {
                this.value = (Vector4)obj;
            }
            else if (definition.Value is ObjectArrayDefinition)
            {
                if (value != null)
                {
                    System.Collections.Generic.List<ObjectInstance> objects = (System.Collections.Generic.List<ObjectInstance>)value;
                    foreach (ObjectInstance instance in objects)
                    {
                        instance.ResetParameters();
                    }
                }
                else
                {
                    ObjectArrayDefinition arr = (ObjectArrayDefinition)definition.Value;
                    System.Collections.Generic.List<ObjectInstance> instances = new System.Collections.Generic.List<ObjectInstance>();
                    for (int i = 0; i < arr.Count; ++i)
                    {
                        instances.Add(new ObjectInstance(C2DGame.Instance.objectDefinitions[arr.TypeName], null));
                    }
                    this.value = instances;
                }
            }
            else if (obj is ObjectInstance && (this.definition.Value == null || this.definition.Value is ObjectInstance))
            {
                this.value = obj;
            }
            else if (obj == null && definition.Value == null)
            {
                this.value = null;
            }
            else if (this.value == null)
            {
                this.value = obj;
            }
            else if (obj == null)
            {
                throw new System.ArgumentException(string.Format("Tried to assign a null to Parameter:\"{0}\"", definition.Name));
            }
            else
            {
                throw new System.ArgumentException(string.Format("Trying to assign Unknown or Incompatible parameter type Value:\"{0}\" Parameter:\"{1}\"", obj, definition.Name));
            }
        }
    }

}
