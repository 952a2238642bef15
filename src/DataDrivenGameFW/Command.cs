/*
 * Represents one command read from an XML element. The element name becomes Name, each attribute
 * becomes a string argument, and child elements make a nested Function. Typed accessors turn
 * argument strings into bools, floats, vectors and object references. Vectors and references fall
 * back to parameters on the owning ObjectInstance, and then to named directions or game objects. A
 * missing or unresolved argument either returns null or throws, depending on the optional flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using System.Globalization;

namespace DataDrivenGameFW
{
    public class Command
    {
        /// <summary>
        /// Keyed by attribute name with exact-case lookups. XML forbids duplicate attributes on one
        /// element, so Add does not collide.
        /// </summary>
        private Dictionary<string, string> Arguments = new Dictionary<string, string>();

        public string Name;

        public Function SubFunction;

        #region Constructor

        public Command(XmlElement element)
        {
            Name = element.Name;

            foreach (XmlAttribute attrib in element.Attributes)
            {
                Arguments.Add(attrib.Name,attrib.Value);
            }

            // "*" selects child elements only, so text or comments alone do not create a
            // SubFunction.
            XmlNodeList children = element.SelectNodes("*");
            if (children.Count > 0)
            {
                SubFunction = new Function(element);
            }
        }

        #endregion

        #region Parsing functions

        public string GetArgument(string name)
        {
            if (Arguments.ContainsKey(name))
            {
                return Arguments[name];
            }
            // Unlike HasArgument, a missing name throws here, with both the argument and the
            // command named in the message.
            throw new ArgumentException(String.Format("Couldn't get argument \"{0}\" for command \"{1}\"", name, Name));
        }

        public bool HasArgument(string name)
        {
            if (Arguments.ContainsKey(name))
            {
                return true;
            }
            return false;
        }

        public static bool ParseBool(string value)
        {
            return bool.Parse(value);
        }

        public static Vector2 ParseVector2(string value)
        {
            // Parts are split on commas and read in invariant culture, so "1.5,-2" gives (1.5,
            // -2). A wrong part count throws ArgumentException, and a non-number makes float.Parse
            // throw.
            string[] sub_values = value.Split(new char[] { ',' });
            if (sub_values.Length != 2)
            {
                throw new ArgumentException(String.Format("{0} is an invalid vector 2 value ", value));
            }
            return new Vector2(float.Parse(sub_values[0], CultureInfo.InvariantCulture), float.Parse(sub_values[1], CultureInfo.InvariantCulture));
        }

		/// <summary>
		/// Only the part count is checked here: "Up" returns false with vector left at zero, while
		/// "1,x" still throws from float.Parse.
		/// </summary>
		public static bool ParseVector2(string value, out Vector2 vector)
        {
            vector = Vector2.Zero;
            string[] sub_values = value.Split(new char[] { ',' });
            if (sub_values.Length != 2)
            {
                return false;
            }
            vector.X = float.Parse(sub_values[0], CultureInfo.InvariantCulture);
            vector.Y = float.Parse(sub_values[1], CultureInfo.InvariantCulture);
            return true;
        }

        public static Vector4 ParseVector4(string value)
        {
            string[] sub_values = value.Split(new char[] { ',' });
            if (sub_values.Length != 4)
            {
                throw new ArgumentException(String.Format("{0} is an invalid vector 4 value ", value));
            }
            return new Vector4(float.Parse(sub_values[0], CultureInfo.InvariantCulture), float.Parse(sub_values[1], CultureInfo.InvariantCulture), float.Parse(sub_values[2], CultureInfo.InvariantCulture), float.Parse(sub_values[3], CultureInfo.InvariantCulture));
        }

        public bool? ResolveArgumentBool(ObjectInstance owner, string name, bool optional)
        {
            if (Arguments.ContainsKey(name))
            {
                // bool.Parse accepts "true" or "false" in any case; other text throws.
                return bool.Parse(Arguments[name]);
            }
            if (optional)
            {
                return null;
            }
            else
            {
                throw new ArgumentNullException(String.Format("could not resolve bool argument {0}, locally in {2} nor against owner {1} ",name,owner,Name));
            }
        }

        public float? ResolveArgumentFloat(ObjectInstance owner, string name, bool optional)
        {
            if (Arguments.ContainsKey(name))
            {
                // Float style with invariant culture accepts forms such as "-0.5" or "1e3", but
                // not thousands separators.
                return float.Parse(Arguments[name], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (optional)
            {
                return null;
            }
            else
            {
                throw new ArgumentNullException(String.Format("could not resolve float argument {0}, locally in {2} nor against owner {1} ", name, owner, Name));
            }
        }

        /// <summary>
        /// Resolution goes in order: a literal "x,y" pair, then an owner parameter holding a
        /// Vector2, then a named direction. Example: "-Speed" with owner parameter Speed = (3,4)
        /// yields (-3,-4).
        /// </summary>
        public Vector2? ResolveArgumentVector(ObjectInstance owner, string name, bool optional)
        {
            if (Arguments.ContainsKey(name))
            {
                Vector2 result;
                if (ParseVector2(Arguments[name], out result))
                {
                    return result;
                }
                else
                {
                    int multiplier = 1;
                    string vectorarg = Arguments[name];
                    // A leading minus negates whatever the rest resolves to, whether parameter or
                    // direction, so "-Up" yields (0, 1).
                    if (vectorarg[0] == '-')
                    {
                        vectorarg = vectorarg.Substring(1);
                        multiplier = -1;
                    }
                    object r = owner.GetParameter(vectorarg);
                    if (r != null && r is Vector2)
                    {
                        return ((Vector2)r) * multiplier;
                    }
                    else
                    {
                        // The axes are screen-style, with Up as -Y. The Local cases rotate by
                        // owner.Rotation in degrees: LocalUp is (0,-1) at 0 and (1,0) at 90,
                        // matching Right.
                        switch (vectorarg)
                        {
                            case "Up":
                                return -Vector2.UnitY * multiplier;
                            case "Down":
                                return Vector2.UnitY * multiplier;
                            case "Left":
                                return -Vector2.UnitX * multiplier;
                            case "Right":
                                return Vector2.UnitX * multiplier;
                            case "LocalUp":
                                {
                                    float rad = MathHelper.ToRadians(owner.Rotation);
                                    return new Vector2((float)Math.Sin(rad), -(float)Math.Cos(rad)) * multiplier;
                                }
                            case "LocalDown":
                                {
                                    float rad = MathHelper.ToRadians(owner.Rotation);
                                    return new Vector2(-(float)Math.Sin(rad), (float)Math.Cos(rad)) * multiplier;
                                }
                            case "LocalLeft":
                                {
                                    float rad = MathHelper.ToRadians(owner.Rotation);
                                    return new Vector2(-(float)Math.Cos(rad), -(float)Math.Sin(rad)) * multiplier;
                                }
                            case "LocalRight":
                                {
                                    float rad = MathHelper.ToRadians(owner.Rotation);
                                    return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad)) * multiplier;
                                }
                        }
                    }
                }
            }
            // Names that match no switch case fall through to here and are treated like a missing
            // argument.
            if (optional)
            {
                return null;
            }
            else
            {
                throw new ArgumentNullException(String.Format("could not resolve vector argument {0}, locally in {2} nor against owner {1} ", name, owner, Name));
            }
        }

        /// <summary>
        /// Resolution goes in order: the word Sender, then an owner parameter holding an
        /// ObjectInstance, then the first instance matching by name, then the first matching by
        /// type name.
        /// </summary>
        public ObjectInstance ResolveArgumentObjectReference(ObjectInstance owner, string name, bool optional, ObjectInstance sender)
        {
            if (Arguments.ContainsKey(name))
            {
                string arg = Arguments[name];
                // Sender is checked first and ignores case, so a parameter or object named Sender
                // is never reached. The sender is returned as passed, even when null.
                if (String.Compare(arg, "Sender", true) == 0)
                {
                    return sender;
                }
                object param = owner.GetParameter(arg);
                if (param != null && param is ObjectInstance)
                {
                    return ((ObjectInstance)param);
                }
                else
                {
                    // There are two full passes, so a name match anywhere in the list beats a type
                    // match earlier in it. Within each pass the first hit in list order wins.
                    foreach (ObjectInstance other in C2DGame.Instance.objectInstances)
                    {
                        if (other.IsNamed(arg))
                        {
                            return other;
                        }
                    }
                    foreach (ObjectInstance other in C2DGame.Instance.objectInstances)
                    {
                        if (other.IsTypeName(arg))
                        {
                            return other;
                        }
                    }
                }
            }
            if (optional)
            {
                return null;
            }
            else
            {
                throw new ArgumentNullException(String.Format("could not resolve object reference {0}, locally in {2} nor against owner {1} ", name, owner, Name));
            }
        }

        #endregion
        
    }
}
