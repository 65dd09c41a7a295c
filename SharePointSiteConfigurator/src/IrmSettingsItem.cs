using System.Xml.Linq;

namespace SharePointSiteConfigurator
{
    /// <summary>
    /// IRM item
    /// </summary>
    public class IrmSettingsItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IrmSettingsItem" /> class.
        /// </summary>
        /// <param name="listInstance">The list instance.</param>
        /// <param name="irmEnabled">if set to <c>true</c> [irm enabled].</param>
        /// <param name="irmTitle">The irm title.</param>
        /// <param name="irmDescription">The irm description.</param>
        /// <param name="irmPrint">if set to <c>true</c> [irm print].</param>
        /// <param name="irmVba">if set to <c>true</c> [irm VBA].</param>
        /// <param name="irmOffline">if set to <c>true</c> [irm offline].</param>
        /// <param name="irmOfflineDays">The irm offline days.</param>
        /// <param name="irmReject">if set to <c>true</c> [irm reject].</param>
        /// <param name="irmExpire">if set to <c>true</c> [irm expire].</param>
        /// <param name="irmExpireDate">The irm expire date.</param>
        public IrmSettingsItem(string listInstance, bool irmEnabled, string irmTitle, string irmDescription, bool irmPrint, bool irmVba, bool irmOffline, int irmOfflineDays, bool irmReject, bool irmExpire, XAttribute irmExpireDate)
        {
            // Stores the values as given, with no range or consistency checks, so a disabled item
            // can still carry titles, day counts and expiry flags.
            this.ListInstance = listInstance;
            this.IrmEnabled = irmEnabled;
            this.IrmTitle = irmTitle;
            this.IrmDescription = irmDescription;
            this.IrmPrint = irmPrint;
            this.IrmVBA = irmVba;
            this.IrmOffline = irmOffline;
            // The day count is kept even when offline access is off; whatever applies the settings
            // decides whether it matters.
            this.IrmOfflineDays = irmOfflineDays;
            this.IrmReject = irmReject;
            this.IrmExpire = irmExpire;
            // A missing attribute leaves the expiry date null rather than an empty string, so
            // callers must test for null before parsing it.
            if (irmExpireDate == null || irmExpireDate.Value == null)
                this.IrmExpireDate = null;
            else
                this.IrmExpireDate = irmExpireDate.Value;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the list instance.
        /// </summary>
        /// <value>The list instance.</value>
        public string ListInstance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm enabled].
        /// </summary>
        /// <value><c>true</c> if [irm enabled]; otherwise, <c>false</c>.</value>
        public bool IrmEnabled { get; set; }

        /// <summary>
        /// Gets or sets the irm title.
        /// </summary>
        /// <value>The irm title.</value>
        public string IrmTitle { get; set; }

        /// <summary>
        /// Gets or sets the irm description.
        /// </summary>
        /// <value>The irm description.</value>
        public string IrmDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm print].
        /// </summary>
        /// <value><c>true</c> if [irm print]; otherwise, <c>false</c>.</value>
        public bool IrmPrint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm VBA].
        /// </summary>
        /// <value><c>true</c> if [irm VBA]; otherwise, <c>false</c>.</value>
        public bool IrmVBA { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm offline].
        /// </summary>
        /// <value><c>true</c> if [irm offline]; otherwise, <c>false</c>.</value>
        public bool IrmOffline { get; set; }

        /// <summary>
        /// Gets or sets the irm offline days.
        /// </summary>
        /// <value>The irm offline days.</value>
        public int IrmOfflineDays { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm reject].
        /// </summary>
        /// <value><c>true</c> if [irm reject]; otherwise, <c>false</c>.</value>
        public bool IrmReject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [irm expire].
        /// </summary>
        /// <value><c>true</c> if [irm expire]; otherwise, <c>false</c>.</value>
        public bool IrmExpire { get; set; }

        /// <summary>
        /// Gets or sets the irm expire date.
        /// </summary>
        /// <value>The irm expire date.</value>
        public string IrmExpireDate { get; set; }

        #endregion Properties


    }
}
