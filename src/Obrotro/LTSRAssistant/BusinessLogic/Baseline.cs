using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Obrotro.LTSRAssistant.BusinessLogic
{
    /// <summary>
    /// The versions the LTSR baseline requires, from Baseline.xml beside the program.
    /// </summary>
    internal class Baseline
    {
        internal const string DeliveryController = "DeliveryController";

        private readonly Dictionary<string, string> mVersions;

        internal Baseline()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Baseline.xml");
            mVersions = ReadVersions(XDocument.Load(file).Root);
        }

        /// <summary>
        /// A list of Component elements, as Baseline.xml and the hosts write it: type → version.
        /// </summary>
        internal static Dictionary<string, string> ReadVersions(XElement list) =>
            list.Elements("Component").ToDictionary(c => (string)c.Attribute("Type"), c => (string)c.Attribute("Version"));

        internal string RequiredVersion(string type) => mVersions[type];

        /// <summary>
        /// A baseline component complies when its version has the baseline's major and minor and
        /// is not older; a compatible one when it is not older than the listed version.
        /// </summary>
        internal bool Complies(string type, string versionFound, bool isBaselineComponent)
        {
            var required = Version.Parse(RequiredVersion(type));
            return Version.TryParse(versionFound, out Version found)
                && found >= required
                && (!isBaselineComponent || (found.Major == required.Major && found.Minor == required.Minor));
        }
    }
}
