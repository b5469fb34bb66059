using System;
using System.Diagnostics.CodeAnalysis;

namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    ///     This class provide common exception type for <see cref="Plci" /> library.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public class PlciException : System.Exception
    {
        /// <summary>
        ///     No error.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int NoException = 0;

        /// <summary>
        ///     Normale error. Connection can be used further.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int NormalException = 1;

        /// <summary>
        ///     This exception haves additional codes.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int RecoverableException = 2;

        /// <summary>
        ///     This exception haves additional codes.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int FatalException = 3;

        /// <summary>
        ///     Error by memory allocating.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int BadAllocException = 4;

        /// <summary>
        ///     Revocerable File access error.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        protected const int RecoverableFileException = 7;

        /// <summary>
        ///     Lock object for setting and get properties.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Constant needed. Spelling is correct.")]
        private readonly object extAccess = new object();

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlciException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Message.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal PlciException(string message)
            : base(message)
        {
            // This constructor leaves Code and AdditionalCode at zero.
            DateTimeReceived = DateTime.Now;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlciException" /> class.
        /// </summary>
        /// <param name="code">
        ///     Exception occured.
        /// </param>
        /// <param name="additionalCode">
        ///     Additional code. This fields are supported in the current version of
        ///     the PLCI.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal PlciException(int code, int additionalCode)
            : base(GetMessage(code))
        {
            // Only the low 16 bits are kept, while the message above uses the full value. For
            // example, 0x00030005 gives Code 5 but a message looked up for 0x00030005.
            Code = code & 0xFFFF;
            AdditionalCode = additionalCode;
            DateTimeReceived = DateTime.Now;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlciException" /> class.
        /// </summary>
        /// <param name="data">
        ///     <see cref="PlciExceptionData" />.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal PlciException(PlciExceptionData data)
            : base(GetMessage(data.Code))
        {
            // On this path the code is stored without masking.
            Code = data.Code;
            AdditionalCode = data.AddCode;
            DateTimeReceived = DateTime.Now;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlciException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Message.
        /// </param>
        /// <param name="innerException">
        ///     Inner exception.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal PlciException(string message, System.Exception innerException)
            : base(message, innerException)
        {
            lock (extAccess)
            {
                DateTimeReceived = DateTime.Now;
            }
        }

        /// <summary>
        ///     Gets the DateTime when the error was received.
        /// </summary>
        /// <value>
        ///     Contains DateTime.
        /// </value>
        public DateTime DateTimeReceived { get; private set; }

        /// <summary>
        ///     Gets the plc exception number.
        /// </summary>
        /// <value>
        ///     Contains exception type and code.
        /// </value>
        public int Code { get; private set; }

        /// <summary>
        ///     Gets or sets more puplc exception number.
        /// </summary>
        /// <value>
        ///     Additional code.
        /// </value>
        public int AdditionalCode { get; set; }

        /// <summary>
        ///     Gets the message by error code.
        /// </summary>
        /// <param name="code">
        ///     Plc lib error code.
        /// </param>
        /// <returns>
        ///     Error string.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameter has no restrictions.")]
        protected static string GetMessage(int code)
        {
            // Codes are looked up in the PlciError table. A null or empty result is replaced by
            // text that contains the number, so the message is never empty.
            var message = PlciErrorStrings.GetErrorInformation(ErrorSource.PlciError, code);
            if (string.IsNullOrEmpty(message))
            {
                message = "This error code \"" + code + "\" is not implemented.";
            }

            return message;
        }

        /// <summary>
        ///     Throws specialized <see cref="PlciException" /> errors.
        /// </summary>
        /// <param name="exception">
        ///     Exception data.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameter has no restrictions.")]
        internal static void ThrowSpecializedError(PlciExceptionData exception)
        {
            #region Check

            // Dispatch uses the class type, not the code. NormalException (1) and any unlisted
            // class fall through to a plain PlciException. RecoverableFileException derives from
            // RecoverablePlciException, so a catch for the latter also catches file errors.
            switch (exception.ExceptionClassType)
            {
                case FatalException:
                    {
                        throw new FatalPlciException(exception);
                    }

                case RecoverableException:
                    {
                        throw new RecoverablePlciException(exception);
                    }

                case BadAllocException:
                    {
                        throw new BadAllocPlciException(exception);
                    }

                case RecoverableFileException:
                    {
                        throw new RecoverableFileException(exception);
                    }

                // No exception is thrown here. The caller carries on as if its native call had
                // succeeded.
                case NoException:
                    {
                        ////No error.
                        break;
                    }

                default:
                    {
                        throw new PlciException(exception);
                    }
            }
            #endregion
        }
    }
}
