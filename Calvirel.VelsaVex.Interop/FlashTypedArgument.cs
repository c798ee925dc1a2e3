/*
 * Typed argument values for Flash calls, each kept internally as a string and paired with the
 * element name used when the call is serialised. TypedArgumentBase stores the converted string on
 * set and reparses it on every read, so subclasses only supply the two conversions and the type
 * name.
 */
using System;
using System.Xml;

namespace Calvirel.VelsaVex.Interop {
    public interface ITypedArgument {
        string GetStringValue();
        string FlashDataType {
            get;
        }
    }

    abstract class TypedArgumentBase<T> : ITypedArgument {
        /// <summary>
        /// Stays null until Value is first set; reading Value before that passes null to the parse
        /// step, which throws for the number and boolean types.
        /// </summary>
        string m_strValue;

        public virtual T Value {
            get {
                return ConvertFromString(m_strValue);
            }
            set {
                m_strValue = ConvertToString(value);
            }
        }

        /// <summary>
        /// Round-trips through Value, so the result is the stored string parsed and converted
        /// again; for XML this reloads the document and returns its OuterXml.
        /// </summary>
        public string GetStringValue() {
            return ConvertToString(Value);
        }

        public abstract string FlashDataType {
            get;
        }

        protected abstract string ConvertToString(T val);
        protected abstract T ConvertFromString(string val);

        protected TypedArgumentBase() {
        }
    }

    class NumberArgument : TypedArgumentBase<int> {
        protected override string ConvertToString(int val) {
            return val.ToString();
        }

        protected override int ConvertFromString(string val) {
            return int.Parse(val);
        }

        public override int Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
            }
        }

        public override string FlashDataType {
            get {
                return "number";
            }
        }
    }

    class BooleanArgument : TypedArgumentBase<bool> {
        protected override string ConvertToString(bool val) {
            // Lowercased so the text is true or false; bool.Parse reads it back because it ignores
            // case.
            return val.ToString().ToLower();
        }

        protected override bool ConvertFromString(string val) {
            return bool.Parse(val);
        }

        public override string FlashDataType {
            get {
                // Names the element after the value itself rather than a fixed type name, which is
                // how a boolean is encoded in the invoke XML.
                return Value ? "true" : "false";
            }
        }

        public override bool Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
            }
        }
    }

    class StringArgument : TypedArgumentBase<string> {
        protected override string ConvertToString(string val) {
            // Identity conversions, so a null string is stored and returned as null.
            return val;
        }

        protected override string ConvertFromString(string val) {
            return val;
        }

        public override string Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
            }
        }

        public override string FlashDataType {
            get {
                return "string";
            }
        }
    }

    class XmlArgument : TypedArgumentBase<XmlDocument> {
        protected override string ConvertToString(XmlDocument val) {
            return val.OuterXml;
        }

        protected override XmlDocument ConvertFromString(string val) {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(val);
            return doc;
        }

        public override XmlDocument Value {
            get {
                return base.Value;
            }
            set {
                base.Value = value;
            }
        }

        public override string FlashDataType {
            get {
                return "xml";
            }
        }
    }
}
