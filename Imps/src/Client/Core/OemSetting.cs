/*
 * Reads branding strings once, from oem.config in the startup directory, and exposes them
 * read-only through the shared Instance. Each name is selected by a path relative to the root
 * element. For example, <Root><OemSetting><ShortName> Foo </ShortName></OemSetting></Root> gives
 * an OemShortName of "Foo" after trimming. A missing element gives an empty string. A missing
 * file, or one that throws while loading, leaves every value null, because the exception is
 * swallowed before any field is assigned.
 */
using System;
using System.Xml;
using System.IO;
using Imps.Client.Resource;

namespace Imps.Client.Core
{
    public class OemSetting
    {
        /// <summary>
        /// Created by the static initializer, so the file is read once per process and later edits
        /// to oem.config are not seen.
        /// </summary>
        private static OemSetting _oemSetting = new OemSetting();

        private const string _oemCfgFile = "oem.config";
        private const string _NN_oemShortName = "OemSetting/ShortName";
        private const string _NN_oemFullName = "OemSetting/FullName";
        private const string _NN_oemEnglishName = "OemSetting/EnglishName";
        private const string _NN_oemLogo = "OemSetting/Logo";
        private const string _NN_oemTag = "OemSetting/Tag";

        private string _oemShortName;
        private string _oemFullName;
        private string _oemEnglishName;
        private string _oemTag;
        private string _oemLogo;

        private OemSetting()
        {
            string oemCfgFilePath = Path.Combine(ImpsPathInfo.StartupPath, _oemCfgFile);

            if (File.Exists(oemCfgFilePath))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities while
                // loading.
                doc.XmlResolver = null;

                try
                {
                    doc.Load(oemCfgFilePath);

                    // SelectSingleNode returns null when the path has no match, which the ternary
                    // turns into "".
                    XmlNode nodeOemShortName = doc.DocumentElement.SelectSingleNode(_NN_oemShortName);
                    _oemShortName = (nodeOemShortName != null) ? (nodeOemShortName.InnerText.Trim()) : "";

                    XmlNode nodeOemFullName = doc.DocumentElement.SelectSingleNode(_NN_oemFullName);
                    _oemFullName = (nodeOemFullName != null) ? nodeOemFullName.InnerText.Trim() : "";

                    XmlNode nodeOemEnglishName = doc.DocumentElement.SelectSingleNode(_NN_oemEnglishName);
                    _oemEnglishName = (nodeOemEnglishName != null) ? nodeOemEnglishName.InnerText.Trim() : "";

                    XmlNode nodeOemLogo = doc.DocumentElement.SelectSingleNode(_NN_oemLogo);
                    _oemLogo = (nodeOemLogo != null) ? nodeOemLogo.InnerText.Trim() : "";

                    XmlNode nodeOemTag = doc.DocumentElement.SelectSingleNode(_NN_oemTag);
                    _oemTag = (nodeOemTag != null) ? nodeOemTag.InnerText.Trim() : "";
                }
                catch
                {
                }
            }
        }

        public static OemSetting Instance
        {
            get { return _oemSetting; }
        }

        public string OemShortName
        {
            get { return _oemShortName; }
        }

        public string OemFullName
        {
            get { return _oemFullName; }
        }

        public string OemEnglishName
        {
            get { return _oemEnglishName; }
        }

        public string OemTag
        {
            get { return _oemTag;}
        }

        public string OemLogo
        {
            get { return _oemLogo; }
        }
    }
}
