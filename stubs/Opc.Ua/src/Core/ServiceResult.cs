// Stand-in for the OPC UA .NET stack: the result of a service call or operation (a status code
// with its text), and the exception that carries one.
using System;

namespace Opc.Ua
{
    public class ServiceResult
    {
        public ServiceResult(StatusCode code) : this(code, null, null, (LocalizedText)null) { }
        public ServiceResult(uint code) : this(new StatusCode(code)) { }
        public ServiceResult(StatusCode code, LocalizedText localizedText) : this(code, null, null, localizedText) { }

        public ServiceResult(StatusCode code, string symbolicId, string namespaceUri, LocalizedText localizedText)
        {
            StatusCode = code;
            LocalizedText = localizedText;
        }

        public ServiceResult(Exception exception, uint defaultCode, string symbolicId, string namespaceUri, LocalizedText localizedText)
            : this(exception is ServiceResultException sre ? sre.StatusCode : defaultCode, symbolicId, namespaceUri, localizedText ?? exception?.Message) { }

        public ServiceResult(Exception exception) : this(exception, StatusCodes.BadUnexpectedError, null, null, null) { }

        public static readonly ServiceResult Good = new ServiceResult(StatusCodes.Good);

        public StatusCode StatusCode { get; }
        public uint Code => StatusCode.Code;
        public LocalizedText LocalizedText { get; }

        public static bool IsGood(ServiceResult status) => status == null || StatusCode.IsGood(status.StatusCode);
        public static bool IsNotGood(ServiceResult status) => !IsGood(status);
        public static bool IsBad(ServiceResult status) => status != null && StatusCode.IsBad(status.StatusCode);
        public static bool IsGood(StatusCode code) => StatusCode.IsGood(code);
        public static bool IsNotGood(StatusCode code) => StatusCode.IsNotGood(code);
        public static bool IsBad(StatusCode code) => StatusCode.IsBad(code);

        public override string ToString()
        {
            string text = StatusCode.ToString();
            return LocalizedText.IsNullOrEmpty(LocalizedText) ? text : text + " '" + LocalizedText.Text + "'";
        }

        public static implicit operator ServiceResult(uint code) => new ServiceResult(code);
        public static implicit operator ServiceResult(StatusCode code) => new ServiceResult(code);
        public static explicit operator uint(ServiceResult result) => result == null ? StatusCodes.Good : result.Code;
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException() : this(StatusCodes.Bad) { }
        public ServiceResultException(uint statusCode) : this(new ServiceResult(statusCode)) { }
        public ServiceResultException(uint statusCode, string message) : this(new ServiceResult(statusCode, new LocalizedText(message))) { }
        public ServiceResultException(uint statusCode, string message, Exception innerException)
            : base(message, innerException) { Result = new ServiceResult(statusCode, new LocalizedText(message)); }

        public ServiceResultException(ServiceResult status) : base(status?.ToString())
        {
            Result = status ?? new ServiceResult(StatusCodes.Bad);
        }

        public ServiceResult Result { get; }
        public uint StatusCode => Result.Code;
        public LocalizedText LocalizedText => Result.LocalizedText;
    }
}
