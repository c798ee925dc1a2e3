/*
 * UserException carries the registration code and screen name of the user involved, beside the
 * message and inner exception kept by DorneDorException. It survives serialization because
 * GetObjectData stores both values under fixed keys and the protected constructor reads them back
 * under the same keys.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Calvirel.VelsaVex.Model
{
    [Serializable]
    public class UserException : DorneDorException
    {
        private string m_screenName;
        private string m_registrationCode;

        public string ScreenName
        {
            get { return m_screenName; }
            set { m_screenName = value; }
        }

        public string RegistrationCode
        {
            get { return m_registrationCode; }
            set { m_registrationCode = value; }
        }

        /// <summary>
        /// Takes no message, so the base default constructor runs and supplies whatever default
        /// message it has.
        /// </summary>
        public UserException
            (string registrationCode, string screenName)
        {
            m_screenName = screenName;
            m_registrationCode = registrationCode;
        }

        public UserException
            (string registrationCode, string screenName, string message)
            : base(message)
        {
            m_screenName = screenName;
            m_registrationCode = registrationCode;
        }

        public UserException(string registrationCode, string screenName, string message, Exception inner) :
            base(message, inner)
        {
            m_screenName = screenName;
            m_registrationCode = registrationCode;
        }

        protected UserException
            (SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // These keys must match the ones GetObjectData writes; a mismatch makes GetString
            // throw SerializationException on deserialization.
            m_registrationCode = info.GetString("RegistrationCode");
            m_screenName = info.GetString("ScreenName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call comes first so the message and inner exception are stored along with
            // the two extra values.
            base.GetObjectData(info, context);
            info.AddValue("RegistrationCode", m_registrationCode);
            info.AddValue("ScreenName", m_screenName);
        }
    }

}
