/*
 * Message objects describing one Flash function call: the function name, the ordered argument list
 * and the return type string, plus parsing of the player's XML reply into a typed value.
 * VoidMessage builds the argument list. Each TypedMessageBase subclass fixes its return type
 * string and reads its value from the first node of the reply document, storing it in ReturnValue.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Calvirel.VelsaVex.Interop {
    public class VoidMessage {
        public string FunctionName;
        protected ICollection<ITypedArgument> m_args;

        /// <summary>
        /// Returns a fresh array copy, so changes to the returned array do not touch the message's
        /// list.
        /// </summary>
        public ITypedArgument[] GetArguments() {
            ITypedArgument[] args = new ITypedArgument[m_args.Count];
            m_args.CopyTo(args, 0);
            return args;
        }


        public VoidMessage() {
            m_args = new List<ITypedArgument>();
        }

        public virtual string FlashDataTypeString {
            get {
                return FlashDataType.Void;
            }
        }

        public virtual void ClearArguments() {
            m_args.Clear();
        }

        public void DefineNumberArgument(int i) {
            NumberArgument arg = new NumberArgument();
            arg.Value = i;
            m_args.Add(arg);
        }

        public void DefineStringArgument(string str) {
            StringArgument arg = new StringArgument();
            arg.Value = str;
            m_args.Add(arg);
        }

        public void DefineBooleanArgument(bool b) {
            BooleanArgument arg = new BooleanArgument();
            arg.Value = b;
            m_args.Add(arg);
        }

        public void DefineXmlArgument(XmlDocument xdoc) {
            XmlArgument arg = new XmlArgument();
            arg.Value = xdoc;
            m_args.Add(arg);
        }

    }

    public abstract class TypedMessageBase<T> : VoidMessage {
        /// <summary>
        /// Holds default(T) until DefineReturnValue succeeds.
        /// </summary>
        protected T m_returnValue;

        public abstract T DefineReturnValue(string val);

        public T ReturnValue {
            get {
                return m_returnValue;
            }

        }

        public abstract override string FlashDataTypeString {
            get;
        }


        protected TypedMessageBase() : base() {
        }
    }

    public class NumberMessage : TypedMessageBase<int> {
        public override int DefineReturnValue(string val) {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(val);
            // ChildNodes[0] is the document's first node, which is the root element only when no
            // declaration or comment comes before it; for example a reply number element holding
            // 42 yields 42.
            m_returnValue = int.Parse(xdoc.ChildNodes[0].InnerText);

            return m_returnValue;
        }

        public override string FlashDataTypeString {
            get {
                return FlashDataType.Number;
            }
        }
    }

    public class XmlMessage : TypedMessageBase<XmlDocument> {
        public override XmlDocument DefineReturnValue(string val) {
            XmlDocument tempdoc = new XmlDocument();
            tempdoc.LoadXml(val);
            m_returnValue = new XmlDocument();
            // The root's text is itself XML and is loaded as a second document; an escaped reply
            // such as an xml element holding &lt;a/&gt; gives a document whose root is a.
            m_returnValue.LoadXml(tempdoc.ChildNodes[0].InnerText);

            return m_returnValue;
        }

        public override string FlashDataTypeString {
            get {
                return FlashDataType.Xml;
            }
        }
    }


    public class StringMessage : TypedMessageBase<string> {
        public override string DefineReturnValue(string val) {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(val);
            m_returnValue = xdoc.ChildNodes[0].InnerText;

            // A reply text of null in any letter case becomes the empty string.
            if (string.Compare(m_returnValue, "null", true) == 0) {
                m_returnValue = string.Empty;
            }
            return m_returnValue;
        }

        public override string FlashDataTypeString {
            get {
                return FlashDataType.String;
            }
        }
    }

    public class BooleanMessage : TypedMessageBase<bool> {
        public override bool DefineReturnValue(string val) {
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(val);
            // Reads the element name, not its text, matching how booleans are encoded: a reply
            // that is an empty true element gives true.
            m_returnValue = bool.Parse(xdoc.ChildNodes[0].Name);

            return m_returnValue;
        }

        public override string FlashDataTypeString {
            get {
                return FlashDataType.Boolean;
            }
        }
    }

    /// <summary>
    /// Return type names written into the returntype attribute of the invoke element.
    /// </summary>
    public class FlashDataType {
        public const string String = "string";
        public const string Number = "number";
        public const string Boolean = "boolean";
        public const string Xml = "xml";
        public const string Void = "void";
    }
}
