/*
 * Holds fixed English message texts with format placeholders and applies one shared font and
 * scaling base to forms. InternetDialog calls SetupDefaultFont right after InitializeComponent, so
 * the font is replaced only after the designer layout exists.
 */
namespace LicenseManager
{
    public class LanguageText
    {
        #region Message&Text Default
        public const string ErrorMessage01 = "Error occurred.({0}:{1})";
        public const string ErrorMessage04 = "Not connected to the Internet.";
        public const string ErrorMessage10 = "Error occurred in liceese server.({0}:{1})";
        public const string ErrorMessage11 = "Could not connect to license server.";
        public const string ErrorMessage13 =
		"License management of Syrario could not be started, because the Sentinel LDK License Manager service has not been started.\r\n\r\n" +
		"Please start \"Sentinel LDK License Manager\" from [Control Panel]-[Administrative Tools]-[Services]. (Please set it to automatic and restart the PC)\r\n" +
		"If \"Sentinel LDK License Manager\" is not listed, there is a possibility that Syrario is not installed properly.";
        public const string ErrorMessage17 =
		"License management of Syrario could not be started, Because the Vendor Library can not be found.\r\n\r\n" +
		"there is a possibility that Sentinel Run-time Vendor Library is not installed properly.";
        public const string ErrorMessage18 = "Could not connect to license server.\r\nChange proxy settings and retry?";
        public const string ErrorMessage19 = "An error occurred during driver installation.({0})";

        //共通
        private static System.Drawing.Font defaultFont = null;
        private static System.Drawing.SizeF autoScaleDimensions = new System.Drawing.SizeF();
        public static void SetupDefaultFont(System.Windows.Forms.ContainerControl containerControl)
        {
            // The font and dimensions are built on the first call only; every later container gets
            // the same Font instance.
            if (defaultFont == null)
            {
                // These are the base sizes the form scales against: if the current font measures 7
                // by 15, the width scales by 7/6 and the height by 15/13.
                autoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                defaultFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            }

            System.Windows.Forms.AutoScaleMode orgMode = containerControl.AutoScaleMode;
            // Scaling is switched off while the dimensions and font are set, so these assignments
            // do not rescale the designer layout; the caller's original mode is then put back.
            containerControl.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            containerControl.AutoScaleDimensions = autoScaleDimensions;
            containerControl.Font = defaultFont;
            containerControl.AutoScaleMode = orgMode;
        }
        #endregion
    }
}
