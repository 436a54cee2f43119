/*
 * Serves the client's localized strings, embedded images, icons and cursors, and image files on
 * disk, all through static members. The static constructor runs Initialize, which creates a
 * file-based ResourceManager over the ImpsResources.Strings resource files in the application base
 * directory, captures the executing assembly for manifest resources and sets the culture. Setting
 * Culture rebuilds that state, and GetString always looks up with the current culture. Image
 * loaders go through LoadImage(Stream), which refuses WMF and EMF data, and the icon helpers turn
 * the loaded bitmaps into icons.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Imps.Utils;
namespace Imps.Client
{
    public sealed class ImpsResources
    {
        /// <summary>
        /// Culture passed to every GetString lookup and the starting point of both locale chains;
        /// the Culture setter replaces it.
        /// </summary>
        private static CultureInfo _impsCulture;
        /// <summary>
        /// Existing resource folders along the current culture chain, rebuilt each time the culture
        /// changes.
        /// </summary>
        private static string[] _localeDirs;
        private const string _ourNamespace = "Imps.Client.Resource";
        /// <summary>
        /// Assembly searched by GetResourceStream; Initialize takes the executing assembly, so it
        /// is the one containing this class.
        /// </summary>
        private static Assembly _ourAssembly;
        /// <summary>
        /// Rebuilt on every Culture change, so a reference obtained earlier through Strings still
        /// points to the previous manager.
        /// </summary>
        private static ResourceManager _resourceManager;
        /// <summary>
        /// Runs Initialize before any static member is used, so the manager, assembly and culture
        /// are set before the first lookup.
        /// </summary>
        static ImpsResources()
        {
            ImpsResources.Initialize();
        }
        private ImpsResources()
        {
        }
        /// <summary>
        /// Compares the next signature.Length bytes with the signature and then rewinds to the
        /// starting position, so the caller can keep reading from where it was; the stream must
        /// therefore support seeking. A short read, as with a stream holding fewer bytes than the
        /// signature, counts as no match.
        /// </summary>
        private static bool CheckForSignature(Stream input, byte[] signature)
        {
            long position = input.Position;
            byte[] buffer = new byte[signature.Length];
            int num = input.Read(buffer, 0, buffer.Length);
            bool flag = false;
            if (num == signature.Length)
            {
                flag = true;
                for (int i = 0; i < signature.Length; i++)
                {
                    flag &= signature[i] == buffer[i];
                }
            }
            input.Position = position;
            return flag;
        }
        /// <summary>
        /// Looks for ImpsResources.Strings.resources and
        /// ImpsResources.Strings.&lt;culture&gt;.resources directly in ResourcesDir; the null third
        /// argument selects the default ResourceSet type.
        /// </summary>
        private static ResourceManager CreateResourceManager()
        {
            return ResourceManager.CreateFileBasedResourceManager("ImpsResources.Strings", ResourcesDir, null);
        }
        public static Cursor GetCursor(string cursorName)
        {
            return new Cursor(GetResourceStream(cursorName));
        }
        public static Icon GetIcon(string fileName)
        {
            // Null when GetResourceStream finds no embedded resource of that name, and the method
            // then returns null.
            Stream resourceStream = GetResourceStream(fileName);
            Icon icon = null;
            if (resourceStream != null)
            {
                icon = new Icon(resourceStream);
            }
            return icon;
        }
        public static Icon GetIconFromImage(Image image)
        {
            Icon icon = null;
            if (image != null)
            {
                // Takes ownership of the image: it is disposed once the icon handle exists, so the
                // caller must not use it afterwards. The image must be a Bitmap for the cast to
                // succeed.
                icon = Icon.FromHandle(((Bitmap)image).GetHicon());
                image.Dispose();
            }
            return icon;
        }
        public static Icon GetIconFromImage(string fileName)
        {
            Stream resourceStream = GetResourceStream(fileName);
            Icon result = null;
            if (resourceStream != null)
            {
                Image image = LoadImage(resourceStream);
                result = Icon.FromHandle(((Bitmap)image).GetHicon());
                image.Dispose();
                // Both the decoded image and the resource stream are released once the icon handle
                // exists.
                resourceStream.Close();
            }
            return result;
        }
        public static Icon GetIconFromStream(Stream input)
        {
            Icon icon = null;
            if (input != null)
            {
                Image image = LoadImage(input);
                // LoadImage returns null for WMF and EMF data; the method then returns null and
                // leaves the caller's stream open, while on success it closes that stream.
                if (image == null)
                {
                    return null;
                }
                icon = Icon.FromHandle(((Bitmap)image).GetHicon());
                image.Dispose();
                input.Close();
            }
            return icon;
        }
        public static Image GetImage(string fileName)
        {
            Stream resourceStream = GetResourceStream(fileName);
            Image result = null;
            if (resourceStream != null)
            {
                // The stream is not closed here: an image made by Image.FromStream keeps reading
                // from its stream, so the stream must stay open for the image's lifetime.
                result = ImpsResources.LoadImage(resourceStream);
            }
            return result;
        }
        public static Image GetImageBmpOrPng(string fileNameNoExt)
        {
            // Tries the .bmp first and the .png only when the .bmp is absent or yields null; for
            // "Logo" the names tried are "Imps.Client.Resource.Logo.bmp" and then
            // "Imps.Client.Resource.Logo.png".
            Image image = GetImage(fileNameNoExt + ".bmp");
            if (image == null)
            {
                image = GetImage(fileNameNoExt + ".png");
            }
            return image;
        }
        public static string[] GetInstalledLocales()
        {
            string resourcesDir = ResourcesDir;
            string searchPattern = "ImpsResources.Strings*.resources";
            string[] files = Directory.GetFiles(resourcesDir, searchPattern);
            string[] array = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                string directoryName = Path.GetDirectoryName(path);
                string fileName = Path.GetFileName(path);
                // Strips the extension and then the base name:
                // "ImpsResources.Strings.en-US.resources" leaves ".en-US", and the neutral
                // "ImpsResources.Strings.resources" leaves an empty string.
                string text = fileName.Substring(0, fileName.Length - ".resources".Length).Substring("ImpsResources.Strings".Length);
                string text2;
                if (text.Length > 0 && text[0] == '.')
                {
                    text2 = text.Substring(1);
                }
                else if (text.Length == 0)
                {
                    // The neutral file, which has no culture suffix, is reported as zh-CN, the
                    // culture Initialize starts with.
                    text2 = "zh-CN";
                }
                else
                {
                    text2 = text;
                }
                array[i] = text2;
            }
            return array;
        }
        private static string[] GetLocaleDirs()
        {
            string path = Path.Combine(ResourcesDir, "Resources");
            List<string> list = new List<string>();
            // Walks from the current culture through its parents and stops at the invariant
            // culture, whose Name is empty. For en-US it checks Resources\en-US and then
            // Resources\en under ResourcesDir and keeps only the folders that exist, most specific
            // first.
            for (CultureInfo cultureInfo = _impsCulture; cultureInfo.Name != ""; cultureInfo = cultureInfo.Parent)
            {
                string text = Path.Combine(path, cultureInfo.Name);
                if (Directory.Exists(text))
                {
                    list.Add(text);
                }
            }
            return list.ToArray();
        }
        public static string[] GetLocaleNameChain()
        {
            List<string> list = new List<string>();
            // Same walk without the folder check; for en-US the result is ["en-US", "en"].
            for (CultureInfo cultureInfo = _impsCulture; cultureInfo.Name != ""; cultureInfo = cultureInfo.Parent)
            {
                list.Add(cultureInfo.Name);
            }
            return list.ToArray();
        }
        public static Stream GetResourceStream(string fileName)
        {
            Stream stream = null;
            if (stream == null)
            {
                // Manifest names take the form namespace plus file name, so subfolder resources
                // are passed with dots, for example "Portraits.galrotro.jpg". Returns null when no
                // such resource exists.
                string name = "Imps.Client.Resource." + fileName;
                stream = ImpsResources._ourAssembly.GetManifestResourceStream(name);
            }
            return stream;
        }
        public static string GetString(string stringName)
        {
            // The stored text holds the escape as the literal characters backslash-r and
            // backslash-n, and this replaces them with an actual carriage return and line feed.
            return ImpsResources._resourceManager.GetString(stringName, _impsCulture).Replace("\\r\\n", "\r\n");
        }
        private static void Initialize()
        {
            _resourceManager = CreateResourceManager();
            _ourAssembly = Assembly.GetExecutingAssembly();
            // The culture starts as zh-CN here; the Culture setter then applies the chosen
            // culture for lookups.
            _impsCulture = new CultureInfo("zh-CN");
            _localeDirs = GetLocaleDirs();
        }
        public static bool IsGdiPlusImageAllowed(Stream input)
        {
            byte[] signature = new byte[]
	        {
		        215,
		        205,
		        198,
		        154
	        };
            byte[] signature2 = new byte[]
	        {
		        1,
		        0,
		        0,
		        0
	        };
            // True only when the stream starts with neither four-byte signature. Each check
            // rewinds the stream, so its position is unchanged afterwards.
            return !ImpsResources.CheckForSignature(input, signature2) && !ImpsResources.CheckForSignature(input, signature);
        }
        public static Image LoadImage(Stream input)
        {
            Image image = Image.FromStream(input);
            if (image.RawFormat == ImageFormat.Wmf || image.RawFormat == ImageFormat.Emf)
            {
                image.Dispose();
                image = null;
            }
            // For WMF and EMF the image is disposed and null is returned for those formats.
            return image;
        }
        public static Image LoadImage(string fileName)
        {
            Image image;
            try
            {
                // FileShare.Read lets other readers open the file at the same time; the file
                // stream is closed after its bytes are copied to memory.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The MemoryStream is not disposed because the returned image still reads from
                    // it.
                    MemoryStream memoryStream = new MemoryStream();
                    fileStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    image = LoadImage(memoryStream);
                }
            }
            catch
            {
                // Any failure, such as a missing or locked file or data GDI+ cannot decode, yields
                // null instead of an exception.
                image = null;
            }
            return image;
        }
        public static CultureInfo Culture
        {
            get
            {
                return _impsCulture;
            }
            set
            {
                // Sets the UI culture of the calling thread only. Initialize resets _impsCulture
                // to zh-CN and builds a new ResourceManager, so the chosen culture must be
                // assigned after it and the locale folders recomputed from that culture; reversing
                // these steps would leave lookups on zh-CN.
                System.Threading.Thread.CurrentThread.CurrentUICulture = value;
                Initialize();
                _impsCulture = value;
                _localeDirs = GetLocaleDirs();
            }
        }
        public static string ResourcesDir
        {
            get
            {
                // Same base directory as ImpsPathInfo.StartupPath; the strings files and the
                // Portraits and GroupPortraits folders are looked up under it.
                return FilePathHelper.AppBaseDir;
            }
        }
        public static ResourceManager Strings
        {
            get
            {
                return ImpsResources._resourceManager;
            }
        }
    }
}
