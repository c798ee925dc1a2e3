/*
 * Builds a call to a named function of an embedded Shockwave Flash player as an invoke XML string,
 * sends it through CallFunction and turns the reply into a return value. Each API object owns one
 * message, reached through the abstract Message property. That message holds the function name and
 * the arguments added by the Define…Argument methods. GetMessageString serialises the message,
 * InternalInvoke sends it, and DefineReturnValue lets each subclass parse or drop the reply:
 * FlashVoidApi discards it, while FlashTypedApi hands it to a typed message.
 */
using System.Text;
using AxShockwaveFlashObjects;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Calvirel.VelsaVex.Interop {
    public abstract class FlashApiBase {

        /// <summary>
        /// Each subclass returns the same message instance on every read, so arguments added
        /// through the wrapper methods accumulate across invocations until ClearArguments is
        /// called.
        /// </summary>
        internal abstract VoidMessage Message {
            get;
        }

        public abstract void DefineReturnValue(string invokeReturnValue);

        public virtual string GetMessageString() {
            string result = string.Empty;
            using (MemoryStream stream = new MemoryStream()) {
                XmlTextWriter writer = new XmlTextWriter(stream, new UnicodeEncoding());
                writer.Namespaces = false;
                writer.WriteStartElement("invoke");
                writer.WriteAttributeString("name", Message.FunctionName);
                writer.WriteAttributeString("returntype", Message.FlashDataTypeString);
                ITypedArgument[] args = Message.GetArguments();
                // With no arguments the arguments element is left out. For example, getCount with
                // number 5 and boolean true gives an invoke element named getCount, returntype
                // number, holding a number element with 5 and then an empty element named true.
                if (args.Length > 0) {
                    writer.WriteStartElement("arguments");
                    foreach (ITypedArgument a in args) {
                        // A boolean travels in the element name itself, since its FlashDataType is
                        // true or false, so the element body stays empty.
                        if (a is BooleanArgument) {
                            writer.WriteElementString(a.FlashDataType, string.Empty);
                            continue;
                        }
                        writer.WriteElementString(a.FlashDataType, a.GetStringValue());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.Flush();
                // Rewinds the stream so the reader starts at the first byte written.
                stream.Position = 0;
                StreamReader sr = new StreamReader(stream);
                result = sr.ReadToEnd();
            }
            return result;
        }

        protected FlashApiBase() {
        }

        public virtual void Invoke(AxShockwaveFlash player) {
            DefineReturnValue(InternalInvoke(player));
        }

        protected virtual string InternalInvoke(AxShockwaveFlash player) {
            string ret = string.Empty;
            string msg = string.Empty;
            try {
                msg = GetMessageString();
                Debug.WriteLine(msg);
                ret = player.CallFunction(msg);
            } catch (System.Runtime.InteropServices.COMException cex) {
                Debug.WriteLine("Failed to invoke: " + msg);
                Debug.WriteLine(cex.ToString());
            }
            return ret;
        }

        public void DefineNumberArgument(int i) {
            Message.DefineNumberArgument(i);
        }

        public void DefineStringArgument(string str) {
            Message.DefineStringArgument(str);
        }

        public void DefineBooleanArgument(bool b) {
            Message.DefineBooleanArgument(b);
        }

        public void DefineXmlArgument(XmlDocument xdoc) {
            Message.DefineXmlArgument(xdoc);
        }

        public void ClearArguments() {
            Message.ClearArguments();
        }

    }

    public class FlashVoidApi : FlashApiBase {
        VoidMessage m_message;
        public FlashVoidApi(string functionName)
            : base() {
            m_message = new VoidMessage();
            m_message.FunctionName = functionName;
        }

        public override void DefineReturnValue(string invokeReturnValue) {
            //ignore;
        }

        internal override VoidMessage Message {
            get {
                return m_message;
            }
        }

    }

    public class FlashTypedApi<T, TMessage> : FlashApiBase
        where TMessage : TypedMessageBase<T>, new() {
        TMessage m_tmessage;
        public FlashTypedApi(string functionName)
            : base() {
            m_tmessage = new TMessage();
            m_tmessage.FunctionName = functionName;
        }

        public T ReturnValue {
            get {
                return m_tmessage.ReturnValue;
            }
        }

        internal override VoidMessage Message {
            get {
                return m_tmessage;
            }
        }

        public override void DefineReturnValue(string invokeReturnValue) {
            m_tmessage.DefineReturnValue(invokeReturnValue);
        }

        /// <summary>
        /// Hides the base Invoke rather than overriding it: through a FlashApiBase reference the
        /// base version runs, which stores the value without returning it.
        /// </summary>
        public T Invoke(AxShockwaveFlash player) {
            string ret = InternalInvoke(player);
            m_tmessage.DefineReturnValue(ret);
            return m_tmessage.ReturnValue;
        }

    }
}
