/*
 * Maps dotted, lowercase error codes from registration, login and code checks to display text held
 * in the assembly's resources. Callers pass a code string to the static Translate method.
 * Translate trims and lowercases it, matches it against the constants declared here, and returns
 * the matching resource string. The class holds no state and cannot be instantiated, so every use
 * goes through the constants and Translate. A code that matches no constant is logged and mapped
 * to a generic undefined-code message instead of raising an error.
 */
using System;

namespace Calvirel.VelsaVex.Util
{
    public class Error
    {
        #region Constants
        /// <summary>
        /// Each value is lowercase with no surrounding spaces, which is what lets Translate match
        /// it after trimming and lowercasing its input. A new code containing uppercase letters
        /// could never be matched and would fall through to the undefined-code text.
        /// </summary>
        public const string REGISTER_SCREENNAME_NO = "register.screenname.no";
        public const string REGISTER_SCREENNAME_MIN_LENGTH = "register.screenname.min.length";
        public const string REGISTER_SCREENNAME_MAX_LENGTH = "register.screenname.max.length";
        public const string REGISTER_SCREENNAME_PROFANITY = "register.screenname.profanity";
        public const string REGISTER_PASSWORD_NO = "register.password.no";
        public const string REGISTER_PASSWORD_MIN_LENGTH = "register.password.min.length";
        public const string REGISTER_PASSWORD_MAX_LENGTH = "register.password.max.length";
        public const string REGISTER_PASSWORD_INVALID_CHAR = "register.password.invalid.characters";
        public const string REGISTER_PASSWORD_PROFANITY = "register.password.profanity";
        public const string REGISTER_PASSWORD_SCREENNAME = "register.password.screenname";
        public const string REGISTER_QUESTION_ID_NO = "register.questionid.no";
        public const string REGISTER_ANSWER_NO = "register.answer.no";
        public const string REGISTER_ANSWER_MIN_LENGTH = "register.answer.min.length";
        public const string REGISTER_ANSWER_MAX_LENGTH = "register.answer.max.length";
        public const string REGISTER_ANSWER_PROFANITY = "register.answer.profanity";
        public const string REGISTER_GROUP_ID_NO = "register.groupid.no";
        public const string REGISTER_EXISTING_SCREENNAME = "register.existing.screenname";
        public const string LOGIN_FAIL_ERROR = "login.fail.error";
        public const string NOT_EXISTENT_USER = "not.existent.user";
        public const string CODE_INVALID_ERROR = "code.invalid.error";
        /// <summary>
        /// Matching uses this string value, not the constant's name, so incoming codes must carry
        /// "code.use.exceeded.error" to reach this case.
        /// </summary>
        public const string CODE_USER_EXCEEDED_ERROR = "code.use.exceeded.error";
        public const string CODE_EXPIRED_ERROR = "code.expired.error";
        public const string UNEXPECTED_ERROR = "unexpected.error";
        public const string REGISTER_CODE_DONT_MATCH = "register.code.dont.match";
        /// <summary>
        /// Every constant here also needs a case in Translate and a like-named resource entry;
        /// adding only the constant leaves that code translated as undefined.
        /// </summary>
        public const string USER_EXISTING_RELATION = "user.existing.relation";
        #endregion

        /// <summary>
        /// The constructor is private and throws, so no Error object can be built, even through
        /// reflection; the type only holds constants and the static Translate.
        /// </summary>
        private Error()
        {
            throw new NotImplementedException("Do not support creating Error instance");
        }
        /// <summary>
        /// Every path through the switch assigns transError, so the empty initial value never
        /// reaches the caller.
        /// </summary>
        public static string Translate(string code)
        {
            // Normalising first makes an input like " Login.Fail.Error " match LOGIN_FAIL_ERROR. A
            // null code throws NullReferenceException here, before anything is logged. ToLower
            // follows the current culture's casing rules.
            string codetrim = code.Trim().ToLower();
            string transError = string.Empty;
            // The raw, untrimmed code is logged rather than the normalised one, so the trace shows
            // exactly what the caller passed.
            Trace.Error("Translating error code: {0}", code);
            // A string switch compares the normalised input ordinally against the constant values.
            // Because all values are distinct, the order of the cases does not change which branch
            // runs.
            switch (codetrim)
            {
                case USER_EXISTING_RELATION:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.USER_EXISTING_RELATION;
                    break;
                case REGISTER_SCREENNAME_NO:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_SCREENNAME_NO;
                    break;
                case REGISTER_SCREENNAME_MIN_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_SCREENNAME_MIN_LENGTH;
                    break;
                case REGISTER_SCREENNAME_MAX_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_SCREENNAME_MAX_LENGTH;
                    break;
                case REGISTER_SCREENNAME_PROFANITY:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_SCREENNAME_PROFANITY;
                    break;
                case REGISTER_PASSWORD_NO:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_NO;
                    break;
                case REGISTER_PASSWORD_MIN_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_MIN_LENGTH;
                    break;
                case REGISTER_PASSWORD_MAX_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_MAX_LENGTH;
                    break;
                case REGISTER_PASSWORD_INVALID_CHAR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_INVALID_CHAR;
                    break;
                case REGISTER_PASSWORD_PROFANITY:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_PROFANITY;
                    break;
                case REGISTER_PASSWORD_SCREENNAME:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_PASSWORD_SCREENNAME;
                    break;
                case REGISTER_QUESTION_ID_NO:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_QUESTION_ID_NO;
                    break;
                case REGISTER_ANSWER_NO:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_ANSWER_NO;
                    break;
                case REGISTER_ANSWER_MIN_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_ANSWER_MIN_LENGTH;
                    break;
                case REGISTER_ANSWER_MAX_LENGTH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_ANSWER_MAX_LENGTH;
                    break;
                case REGISTER_ANSWER_PROFANITY:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_ANSWER_PROFANITY;
                    break;
                case REGISTER_GROUP_ID_NO:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_GROUP_ID_NO;
                    break;
                case REGISTER_EXISTING_SCREENNAME:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_EXISTING_SCREENNAME;
                    break;
                case REGISTER_CODE_DONT_MATCH:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.REGISTER_CODE_DONT_MATCH;
                    break;
                case LOGIN_FAIL_ERROR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.LOGIN_FAIL_ERROR;
                    break;
                case NOT_EXISTENT_USER:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.NOT_EXISTENT_USER;
                    break;
                case CODE_INVALID_ERROR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.CODE_INVALID_ERROR;
                    break;
                case CODE_USER_EXCEEDED_ERROR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.CODE_USER_EXCEEDED_ERROR;
                    break;
                case CODE_EXPIRED_ERROR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.CODE_EXPIRED_ERROR;
                    break;
                case UNEXPECTED_ERROR:
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.UNEXPECTED_ERROR;
                    break;
                // An unknown code gets a second trace entry of its own before the fallback, so an
                // unknown code appears twice in the trace and a known one once.
                default:
                    Trace.Error("Undefined error code: {0}", code);
                    transError = Calvirel.VelsaVex.Util.Properties.Resources.UNDEFINED_ERROR_CODE;
                    break;
            }

            // Only the translated text is returned, not the code itself, so a caller that still
            // needs the code must keep its own copy.
            return transError;
        }
    }
}
