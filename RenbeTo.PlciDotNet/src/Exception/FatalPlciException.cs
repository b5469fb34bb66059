using System;
using System.Diagnostics.CodeAnalysis;

namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    ///     This class provide access to the specialized Plc exception <c>"FatalException"</c>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public class FatalPlciException : PlciException
    {
        /// <summary>
        ///     Overwritten message or specialized string.
        /// </summary>
        private string localMessage;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FatalPlciException" /> class.
        ///     Extension for test purposes.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "message", Justification = "Is no reserved Word using as Identifier.")]
        internal FatalPlciException(string message)
            : base(message)
        {
            // Message returns this snapshot, so the text is fixed once the constructor finishes.
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FatalPlciException" /> class.
        /// </summary>
        /// <param name="code">
        ///     Fatal exception occured.
        /// </param>
        /// <param name="addCode">
        ///     Additional error.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal FatalPlciException(int code, int addCode)
            : base(code, addCode)
        {
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FatalPlciException" /> class.
        /// </summary>
        /// <param name="data">
        ///     <see cref="PlciExceptionData" />.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal FatalPlciException(PlciExceptionData data)
            : base(data)
        {
            localMessage = base.Message;

            // A positive additional code is looked up in the StdComError table. A non-empty hit
            // replaces the PlciError text in Message, while Code still holds the main code. Zero,
            // negative or unknown values keep the base text.
            if (data.AddCode > 0)
            {
                var errorMessage = PlciErrorStrings.GetErrorInformation(ErrorSource.StdComError, data.AddCode);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    localMessage = errorMessage;
                }
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FatalPlciException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        /// <param name="innerException">
        ///     None.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal FatalPlciException(string message, System.Exception innerException)
            : base(message, innerException)
        {
            localMessage = base.Message;
        }

        /// <summary>
        ///     Gets the local message.
        /// </summary>
        /// <value>
        ///     Contains overwritten message or specialized string.
        /// </value>
        public override string Message
        {
            // The property returns the stored field instead of the base message, so the
            // additional-code text shows wherever Message is read.
            get
            {
                return localMessage;
            }
        }
    }
}
