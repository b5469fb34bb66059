using System;
using System.Diagnostics.CodeAnalysis;

namespace RenbeTo.PlciDotNet.Exception
{
    /// <summary>
    ///     This class provide access to the specialized Plc exception <c>"RecoverableFileException"</c>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public class RecoverableFileException : RecoverablePlciException
    {
        /// <summary>
        ///     Overwritten message or specialized string.
        /// </summary>
        private string localMessage;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverableFileException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "message", Justification = "Is no reserved Word using as Identifier.")]
        internal RecoverableFileException(string message)
            : base(message)
        {
            // This class keeps its own field because the parent's field is private, and Message is
            // overridden again to read it.
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverableFileException" /> class.
        /// </summary>
        /// <param name="code">
        ///     Exception occured.
        /// </param>
        /// <param name="addCode">
        ///     Additional error.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverableFileException(int code, int addCode)
            : base(code, addCode)
        {
            localMessage = base.Message;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverableFileException" /> class.
        /// </summary>
        /// <param name="data">
        ///     <see cref="PlciExceptionData" />.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverableFileException(PlciExceptionData data)
            : base(data)
        {
            // base.Message calls the RecoverablePlciException getter, so this snapshot may already
            // hold StdComError text for the same additional code.
            localMessage = base.Message;

            // The additional code is looked up in the FileError table. A hit replaces the text,
            // and a miss keeps the StdComError or PlciError text taken above.
            if (data.AddCode > 0)
            {
                var errorMessage = PlciErrorStrings.GetErrorInformation(ErrorSource.FileError, data.AddCode);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    localMessage = errorMessage;
                }
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RecoverableFileException" /> class.
        /// </summary>
        /// <param name="message">
        ///     Contains ErrorMessage.
        /// </param>
        /// <param name="innerException">
        ///     None.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Member is not exposed.")]
        internal RecoverableFileException(string message, System.Exception innerException)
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
            // The property returns this class's field, so the FileError text takes precedence over
            // the parent's message.
            get
            {
                return localMessage;
            }
        }
    }
}
