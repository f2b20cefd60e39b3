/*
 * Two plain holders of licence and branding settings. A ClientConfig carries a client's name,
 * NipList, licence end date and feature flags, and points to the DistributorConfig it was built
 * with. Both are filled once through their constructors and read through internal fields.
 */
using System;
using System.Collections.Generic;

namespace JPK.Helpers
{
    class ClientConfig
    {
        internal List<string> NipList;
        internal DateTime LicenseEndDate;
        internal bool ShowExcel;
        internal bool IsDemo;
        internal bool HasDebug;
        internal DistributorConfig Distributor;
        internal string Name;

        public ClientConfig(DistributorConfig distributor,
                            string name,
                            List<string> nipList,
                            DateTime licenseEndDate,
                            bool showExcel = false,
                            bool isDemo = false,
                            bool hasDebug = false)
        {
            // The list is stored by reference, not copied, so later changes to the caller's list
            // show up here; no argument is checked for null.
            NipList = nipList;
            Name = name;
            ShowExcel = showExcel;
            IsDemo = isDemo;
            Distributor = distributor;
            LicenseEndDate = licenseEndDate;
            HasDebug = hasDebug;
        }
    }

    class DistributorConfig
    {
        internal bool HasBanner;
        internal string Name;
        internal string UrlLabel;
        internal string Url;

        public DistributorConfig(string name, bool hasBanner, string urlLabel, string url)
        {
            HasBanner = hasBanner;
            Name = name;
            UrlLabel = urlLabel;
            Url = url;
        }
    }

}
