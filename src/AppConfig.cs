/*
 * Holds process-wide static settings: demo line limits, buffer size, file limit, a version string
 * read from the executing assembly, and the distributor and client configuration objects.
 */
using JPK.Helpers;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace JPK
{
    static class AppConfig
    {
        static internal int DemoLinesNo = 5;
        static internal int DemoCreatorLinesNo = 2;
		public static int BufferSize = 20000;
        static internal string Password = "PASSWORD_PLACEHOLDER";
        static internal int MaxNumberOfFiles = 5;

        /// <summary>
        /// The version is Major.Minor, with .Build appended only when Build is nonzero; for
        /// example, 2.3.0 gives "2.3" and 2.3.4 gives "2.3.4".
        /// </summary>
        internal static readonly string version = string.Format("{0}.{1}", Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor) + (Assembly.GetExecutingAssembly().GetName().Version.Build != 0 ? "." + Assembly.GetExecutingAssembly().GetName().Version.Build : "");


        static internal DistributorConfig peldevio = new DistributorConfig("peldevio", true, "www.distributor-one.example/jpk", "http://www.distributor-one.example/jpk");
        static internal DistributorConfig calvoVel = new DistributorConfig("calvoVel", false, "www.shop.example/sklep", "http://www.shop.example/sklep");
        /// <summary>
        /// Static initializers run in textual order, so calvoVel must stay declared above Client or
        /// Client would receive null.
        /// </summary>
        static internal ClientConfig Client = new ClientConfig(calvoVel, "Demo - Creator", new List<string> {"1111111111" }, new DateTime(9999, 12, 31), false, true,false );
    }
}
