namespace LicenseManager
{
    using System.Collections.Generic;
    using System.Linq;

    internal partial class LDKService
    {
        #region Utility
        /// <summary>
        /// Joins the parameters as key=value pairs with '&amp;', in the dictionary's order. The
        /// values go as they are, because CreateCommonParameters already escapes those that need it.
        /// </summary>
        private static string GetParametersString(Dictionary<string, string> @params)
        {
            return string.Join("&", @params.Select(pair => pair.Key + "=" + pair.Value));
        }
        #endregion
    }
}
