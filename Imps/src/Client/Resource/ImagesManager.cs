/*
 * Supplies built-in portrait images for single and group use. ImpsPortrait loads each built-in
 * portrait once into a static field, from the Portraits or GroupPortraits folder under
 * ImpsResources.ResourcesDir or, for the galrotro image, from an embedded resource, and it resizes
 * the cached image on every request. Portrait lists come from a Portraits.xml file in each folder,
 * read from disk when possible and otherwise from an embedded copy, and are then matched against
 * image files on disk. Image loading runs through ImpsResources.LoadImage and ImageHelper, and
 * image failures come back as null rather than as exceptions. ImpsIconsCollection holds one shared
 * instance created when the type initializes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Imps.Utils;

namespace Imps.Client.Resource
{
    public class ImpsPortrait 
    {
        #region Fields of the class

        #region Const

        /// <summary>
        /// File names are relative to PortraitDir or GroupPortraitDir on disk; the galrotro one is
        /// an embedded resource.
        /// </summary>
        private const string _boyPortrait = "default1.jpg";
        /// <summary>
        /// Same file name as _groupPortrait, but resolved under PortraitDir rather than
        /// GroupPortraitDir, so the two refer to different files.
        /// </summary>
        private const string _defaultPortrait = "default.jpg";
        private const string _girlPortrait = "default0.jpg";
        private const string _groupPortrait = "default.jpg";
        private const string _groupRootNameSpace = "GroupPortraits";
        private const string _mobilePortrait = "mobilebuddy.jpg";
        private const string _portraitFileEx = "*.jpg";
        private const string _rootNameSpace = "Portraits.";
        private const string _galrotroPortrait = "galrotro.jpg";
        private const string _xmlDesPath = "Portraits/file[@name='{0}']";
        private const string _xmlPortraitFileName = "Portraits.xml";
        private const string _xmlPortraitPath = "Portraits/file";

        #endregion

        #region Static

        /// <summary>
        /// Full-size cached images, filled on first request. volatile makes a value written by one
        /// thread visible to other threads, and a failed load leaves the field null, so the next
        /// call tries again.
        /// </summary>
        private static volatile Image _boyPortraitImg;
        private static volatile Image _defaultGroupPortraitImg;
        private static volatile Image _defaultPortraitImg;
        private static volatile Image _girlPortraitImg;
        private static string _groupPortraitDir;
        private static volatile Image _mobilePortraitImg;
        private static string _portraitDir;
        private static volatile Image _galrotroPortraitImg;
        /// <summary>
        /// Parsed Portraits.xml documents, built on first access by xmlGroupPortrait and
        /// xmlPortrait.
        /// </summary>
        private static XmlDocument _xmlGroupPortrait;
        private static XmlDocument _xmlPortrait;

        #endregion

        
        #endregion

        #region Static Initialization

        static ImpsPortrait()
        {
            Init();
        }

        #endregion

        #region Members of the class

        #region Static Functions

        #region Publics

        public static Image GetBoyPortrait(int width, int height)
        {
            if (_boyPortraitImg == null)
            {
                _boyPortraitImg = GetPortrait(Path.Combine(PortraitDir, _boyPortrait));
            }
            // The cache holds the image at file size, and every call resizes from it. When width
            // and height equal that size, the cached instance itself is returned, so disposing the
            // result would break later calls.
            return GetPortrait(_boyPortraitImg, width, height);
        }

        public static Image GetDefaultGroupPortrait(int width, int height)
        {
            if (_defaultGroupPortraitImg == null)
            {
                _defaultGroupPortraitImg = GetPortrait(Path.Combine(GroupPortraitDir, _groupPortrait));
            }
            return GetPortrait(_defaultGroupPortraitImg, width, height);
        }

        public static Portrait[] GetDefaultGroupPortraits()
        {
            return GetDefaultPortraits(xmlGroupPortrait, GroupPortraitDir);
        }


        public static Image GetDefaultPortrait(int width, int height)
        {
            if (_defaultPortraitImg == null)
            {
                _defaultPortraitImg = GetPortrait(Path.Combine(PortraitDir, _defaultPortrait));
            }
            return GetPortrait(_defaultPortraitImg, width, height);
        }

        public static Portrait[] GetDefaultPortraits()
        {
            return GetDefaultPortraits(xmlPortrait, PortraitDir);
        }

        private static Portrait[] GetDefaultPortraits(XmlDocument xmlDocPortrait, string portraitPath)
        {
            // Selects file elements under a Portraits child of the document element; each
            // element's name attribute is a file name in portraitPath, and its text is the
            // description.
            XmlNodeList xmlNodeList = xmlDocPortrait.DocumentElement.SelectNodes(_xmlPortraitPath);
            List<Portrait> list = new List<Portrait>(xmlNodeList.Count);
            foreach (XmlNode node in xmlNodeList)
            {
                string portName = XmlHelper.ReadXmlAttributeString(node, "name");
                string des = node.InnerText;
                // An entry is skipped when the description is empty, the file does not exist or
                // the image fails to load. A file element named a.jpg whose text is Sunny, with
                // a.jpg present, gives one Portrait holding that image and "Sunny".
                if (des.Length > 0)
                {
                    string filePath = Path.Combine(portraitPath, portName);
                    if (File.Exists(filePath))
                    {
                        Image img = GetPortrait(filePath);
                        if (img != null)
                        {
                            list.Add(new Portrait(img, des));
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public static Image GetGirlPortrait(int width, int height)
        {
            if (_girlPortraitImg == null)
            {
                _girlPortraitImg = GetPortrait(Path.Combine(PortraitDir, _girlPortrait));
            }
            return GetPortrait(_girlPortraitImg, width, height);
        }

        public static Image GetMobilePortrait(int width, int height)
        {
            if (_mobilePortraitImg == null)
            {
                _mobilePortraitImg = GetPortrait(Path.Combine(PortraitDir, _mobilePortrait));
            }
            return GetPortrait(_mobilePortraitImg, width, height);
        }

        private static Image GetPortrait(string path)
        {
            try
            {
                // Returns null when the file cannot be read or holds WMF or EMF data.
                return ImpsResources.LoadImage(path);
            }
            catch
            {
                return null;
            }
        }

        internal static Image GetPortrait(Image image, int width, int height)
        {
            if (image == null)
            {
                return null;
            }
            try
            {
                // There are three cases. An exact size returns the same instance without copying,
                // equal width and height go to the square thumbnail helper, and anything else goes
                // to the general helper. For a 96x96 source, 96x96 returns it unchanged, 48x48
                // gives a square thumbnail and 48x32 a general one; any exception gives null.
                if (width == image.Width && height == image.Height)
                {
                    return image;
                }
                if (width == height)
                {
                    return ImageHelper.GetSquareThumbnailImage(image, width);
                }

                return ImageHelper.GetThumbnailImage(image, width, height, true);
            }
            catch
            {
                return null;
            }
        }

        public static Image GetPortrait(string path, int width, int height)
        {
            try
            {
                // Loads from the path on every call with no caching, choosing the square helper
                // when width equals height; any exception gives null.
                if (width == height)
                {
                    return ImageHelper.GetSquareThumbnailImage(path, width);
                }
                return ImageHelper.GetThumbnailImage(path, width, height);
            }
            catch
            {
                return null;
            }
        }

        public static Image GetGalrotroPortrait(int width, int height)
        {
            if (_galrotroPortraitImg == null)
            {
                // Read from the embedded resource rather than from PortraitDir; if the resource is
                // absent the field stays null, so later calls try again.
                _galrotroPortraitImg = ImpsResources.GetImage((_rootNameSpace + _galrotroPortrait));
            }
            return GetPortrait(_galrotroPortraitImg, width, height);
        }


        private static void Init()
        {
        }
        #endregion

        #endregion

        #region Properties of the class

        #region Publics

        public static string GroupPortraitDir
        {
            get
            {
                if (_groupPortraitDir == null)
                {
                    // Computed once and cached: the GroupPortraits subfolder of ResourcesDir.
                    _groupPortraitDir = Path.Combine(ImpsResources.ResourcesDir, _groupRootNameSpace);
                }
                return _groupPortraitDir;
            }
        }

        public static string PortraitDir
        {
            get
            {
                if (_portraitDir == null)
                {
                    // Computed once and cached: the Portraits subfolder of ResourcesDir.
                    _portraitDir = Path.Combine(ImpsResources.ResourcesDir, "Portraits");
                }
                return _portraitDir;
            }
        }

        #endregion

        #region Internals

        internal static XmlDocument xmlGroupPortrait
        {
            get
            {
                if (_xmlGroupPortrait == null)
                {
                    _xmlGroupPortrait = new XmlDocument();
                    bool isNotFromDisk = true;
                    string path = Path.Combine(GroupPortraitDir, _xmlPortraitFileName);

                    // The disk copy is preferred. A missing file, or one that fails to parse,
                    // leaves isNotFromDisk true, so the embedded copy is loaded instead.
                    if (File.Exists(path))
                    {
                        try
                        {
                            _xmlGroupPortrait.Load(path);
                            isNotFromDisk = false;
                        }
                        catch
                        {
                        }
                    }

                    if (isNotFromDisk)
                    {
                        _xmlGroupPortrait.Load(ImpsResources.GetResourceStream("GroupPortraits" + _xmlPortraitFileName));
                    }
                }
                return _xmlGroupPortrait;
            }
        }

        internal static XmlDocument xmlPortrait
        {
            get
            {
                if (_xmlPortrait == null)
                {
                    _xmlPortrait = new XmlDocument();
                    bool isNotFromDisk = true;
                    string path = Path.Combine(PortraitDir, _xmlPortraitFileName);

                    // Same disk-then-embedded order as xmlGroupPortrait, reading Portraits.xml
                    // from PortraitDir.
                    if (File.Exists(path))
                    {
                        try
                        {
                            _xmlPortrait.Load(path);
                            isNotFromDisk = false;
                        }
                        catch
                        {
                        }
                    }

                    if (isNotFromDisk)
                    {
                        // The fallback name resolves to the embedded resource
                        // Imps.Client.Resource.Portraits.Portraits.xml.
                        _xmlPortrait.Load(ImpsResources.GetResourceStream(_rootNameSpace + _xmlPortraitFileName));
                    }
                }
                return _xmlPortrait;
            }
        }



        #endregion

        #endregion

        #endregion
    }


    public class ImpsIconsCollection
    {
      
        #region Initialization

        private static void Init()
        {
        }
        #endregion

        #region Properties

        public ImpsIconsCollection Instance
        {
            get
            {
                return _icons;
            }
        }

     

        #endregion

        /// <summary>
        /// Created once during type initialization; Instance returns this same object on every
        /// access.
        /// </summary>
        private static ImpsIconsCollection _icons = new ImpsIconsCollection();
    }
}
