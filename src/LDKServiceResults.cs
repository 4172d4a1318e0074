/*
 * Data contracts that DataContractJsonSerializer fills from the license server's JSON replies.
 * LDKServiceException builds itself from an ErrorResult, and LDKService.Licensing reads a
 * LicensingResult.
 */
namespace LicenseManager
{
    using System;
    using System.Runtime.Serialization;

    #region Common

    internal enum ErrorCode
    {
        Unknown,
    }

    [DataContract]
    internal class ErrorResult
    {
        /// <summary>
        /// The JSON key ErrorCode is bound to this text field so that the name ErrorCode stays free
        /// for the parsed enum property below.
        /// </summary>
        [DataMember(Name = "ErrorCode")]
        public string ErrorCodeText;

        [DataMember]
        public int ErrorSubCode;

        [DataMember]
        public string Message;

        [DataMember]
        public string MessageDetail;

        [DataMember]
        public string[] Data;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get
            {
                var errorCode = ErrorCode.Unknown;
                return (Enum.TryParse<ErrorCode>(this.ErrorCodeText, out errorCode) ? errorCode : ErrorCode.Unknown);
            }
        }
    }

    #endregion // Common

    #region Licensing
    [DataContract]
    internal class LicensingResult
    {
        [DataMember]
        public string V2C;
    }
    #endregion // Licensing
}
