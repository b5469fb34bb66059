using System;
using System.Diagnostics.CodeAnalysis;

namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    ///     This class provide access to the specialized Plc exception <c>"RecoverableException"</c>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public class RecoverablePlciException : PlciException
    {
        /// <summary>
        ///     Overwritten message or specialized string.
        /// </summary>
        private string localMessage;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverablePlciException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "message", Justification = "Is no reserved Word using as Identifier.")]
        internal RecoverablePlciException(string message)
            : base(message)
        {
            // Message returns this snapshot, so the text is fixed once the constructor finishes.
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverablePlciException" /> class.
        /// </summary>
        /// <param name="code">
        ///     Exception occured.
        /// </param>
        /// <param name="addCode">
        ///     Additional error.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverablePlciException(int code, int addCode)
            : base(code, addCode)
        {
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverablePlciException" /> class.
        /// </summary>
        /// <param name="data">
        ///     <see cref="PlciExceptionData" />.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverablePlciException(PlciExceptionData data)
            : base(data)
        {
            localMessage = base.Message;

            // A positive additional code is looked up in the StdComError table. A non-empty hit
            // replaces the PlciError text, while zero, negative or unknown values keep it.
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
        ///     Initializes a new instance of the <see cref="RecoverablePlciException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        /// <param name="innerException">
        ///     None.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverablePlciException(string message, System.Exception innerException)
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
            // The property returns the stored field, so any StdComError text replaces the base
            // message for every reader.
            get
            {
                return localMessage;
            }
        }
    }
}
