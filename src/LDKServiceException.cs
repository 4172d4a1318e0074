namespace LicenseManager
{
    using System;

    internal class LDKServiceException : Exception
    {
        /// <summary>
        /// The error code that the server returned.
        /// </summary>
        private ErrorCode errorCode;
        private int errorSubCode;

        /// <summary>
        /// Creates the exception from the error that the server returned.
        /// </summary>
        public LDKServiceException(ErrorResult error)
            : base(error.Message)
        {
            ErrorCode resultCode;
            // A null or unrecognised code maps to Unknown. A numeric string parses even when no
            // member has that value.
            this.errorCode = Enum.TryParse<ErrorCode>(error.ErrorCodeText, out resultCode) ? resultCode : ErrorCode.Unknown;
            this.errorSubCode = error.ErrorSubCode;

            if (error.Data != null)
            {
                foreach (var text in error.Data)
				{
                    if (string.IsNullOrEmpty(text)) continue;

                    // Only the first '=' splits the entry, so "a=b=c" gives key "a" and value
                    // "b=c". Entries with no '=' or an empty key are skipped.
                    var index = text.IndexOf('=');
                    if (index > 0)
                    {
                        var key = Uri.UnescapeDataString(text.Substring(0, index));
                        var value = Uri.UnescapeDataString(text.Substring(index + 1));
                        // A repeated key throws ArgumentException from Data.Add.
                        this.Data.Add(key, value);
                    }
                }
            }
        }

        public ErrorCode ErrorCode
        {
            get { return this.errorCode; }
        }
        /// <summary>
        /// Gets the sub code that tells the error apart within its code.
        /// </summary>
        public int ErrorSubCode
        {
            get { return this.errorSubCode; }
        }
    }
}
