/*
 * Compresses strings and files with GZip. Strings go UTF-8 to gzip to Base64 and back; both
 * decompress routines take the uncompressed length from the last four bytes of the gzip data, the
 * ISIZE trailer, to size their output buffer. The string methods swallow failures and return an
 * empty string, while the file methods let exceptions propagate after closing their streams.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Imps.Utils
{
    public class GZipHelper
    {
        static Encoding encode = Encoding.UTF8; 

        /// <summary>
        ///  压缩字符串
        /// </summary>
        public static string CompressString(string input)
        {
            // A null input throws here, outside the try, whereas an empty one returns an empty
            // string with no gzip header at all.
            if (input.Length == 0)
                return string.Empty;

            string output = string.Empty;

            MemoryStream ms = null;
            GZipStream zip = null;
            try
            {
                byte[] zippedData = encode.GetBytes(input);
                ms = new MemoryStream();
                // leaveOpen is true so that disposing the GZipStream, which writes the gzip footer
                // into ms, leaves ms readable for ToArray afterwards.
                using (zip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    zip.Write(zippedData, 0, zippedData.Length);
                }
                byte[] outputArr = ms.ToArray();
                output = Convert.ToBase64String(outputArr);
            }
            catch
            {
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                }
                if (zip != null)
                {
                    zip.Dispose();
                }
            }
            return output;
        }

        public static string DecompressString(string base64String)
        {
            if (base64String.Length == 0)
                return string.Empty;
            string output = string.Empty;

            try
            {
                byte[] inputArr = Convert.FromBase64String(base64String);

                // The final four bytes hold the uncompressed size; BitConverter reads them in
                // machine byte order, which matches gzip's little-endian field on little-endian
                // hosts. Input shorter than four bytes throws and yields an empty string.
                int lengthDecompressed = BitConverter.ToInt32(new byte[4]
                    { inputArr[inputArr.Length - 4], inputArr[inputArr.Length - 3], inputArr[inputArr.Length - 2], inputArr[inputArr.Length - 1] }, 0);

                using (MemoryStream ms = new MemoryStream(inputArr, 0, inputArr.Length))
                {
                    using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        byte[] resultArr = new byte[lengthDecompressed];
                        int total = 0;
                        int bytesRead;
                        // Read may return fewer bytes than asked, so the loop continues until the
                        // buffer is full or the stream ends, and only the total actually read is
                        // decoded.
                        while (total < lengthDecompressed &&
                            (bytesRead = zip.Read(resultArr, total, lengthDecompressed - total)) > 0)
                        {
                            total += bytesRead;
                        }
                        output = encode.GetString(resultArr, 0, total);
                    }
                }
            }
            catch
            {
            }

            return output;
        }


        /// <summary>
        /// 压缩文件
        /// </summary>
        public static void CompressFile(string sourceFile, string destinationFile)
        {
            if (File.Exists(sourceFile) == false)
            {
                throw new FileNotFoundException();
            }

            byte[] b = null;
            FileStream fsReader = null;
            FileStream fsWriter = null;
            GZipStream zip = null;
            try
            {
                // The whole source file is loaded into memory in one Read; a short read throws
                // ApplicationException instead of compressing partial data.
                fsReader = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                b = new byte[fsReader.Length];
                int rlen = fsReader.Read(b, 0, b.Length);
                if (rlen != b.Length)
                {
                    throw new ApplicationException();
                }

                fsWriter = new FileStream(destinationFile, FileMode.Create, FileAccess.Write);
                zip = new GZipStream(fsWriter, CompressionMode.Compress, true);

                zip.Write(b, 0, b.Length);
            }
            finally
            {
                if (fsReader != null)
                {
                    fsReader.Close();
                }
                // zip is closed before fsWriter because closing the GZipStream flushes the
                // remaining compressed data and footer into fsWriter, which leaveOpen kept open.
                if (zip != null)
                {
                    zip.Close();
                }
                if (fsWriter != null)
                {
                    fsWriter.Close();
                }
            }
        }


        /// <summary>
        /// 解压文件
        /// </summary>
        public static void DecompressFile(string sourceFile, string destinationFile)
        {
            if (File.Exists(sourceFile) == false)
            {
                throw new FileNotFoundException();
            }
            FileStream sourceStream = null;
            FileStream destinationStream = null;
            GZipStream decompressedStream = null;

            byte[] quartetBuffer = null;
            try
            {
                sourceStream = new FileStream(sourceFile, FileMode.Open);
                decompressedStream = new GZipStream(sourceStream,
                    CompressionMode.Decompress, true);
                quartetBuffer = new byte[4];
                // The last four bytes are read first, then the position is reset to 0 so
                // decompression starts at the gzip header.
                int position = (int)sourceStream.Length - 4;
                sourceStream.Position = position;
                sourceStream.Read(quartetBuffer, 0, 4);
                sourceStream.Position = 0;
                int checkLength = BitConverter.ToInt32(quartetBuffer, 0);

                // The buffer carries 100 bytes of slack beyond the trailer size because each Read
                // asks for up to 100 bytes at the current offset, which must fit in the array.
                byte[] buffer = new byte[checkLength + 100];
                int offset = 0;
                int total = 0;

                while (true)
                {
                    int bytesRead = decompressedStream.Read(buffer, offset, 100);
                    if (bytesRead == 0)
                        break;
                    offset += bytesRead;
                    total += bytesRead;
                }
                // The destination is only created after the whole source has been decompressed, so
                // a failure while reading leaves the destination untouched.
                destinationStream = new FileStream(destinationFile, FileMode.Create);
                destinationStream.Write(buffer, 0, total);
                destinationStream.Flush();
            }
            finally
            {
                if (sourceStream != null)
                {
                    sourceStream.Close();
                }
                if (decompressedStream != null)
                {
                    decompressedStream.Close();
                }
                if (destinationStream != null)
                {
                    destinationStream.Close();
                }
            }

        }
    }
}
