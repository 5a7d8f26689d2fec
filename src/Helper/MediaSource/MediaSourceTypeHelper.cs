/*
 * Decides whether a disc folder holds AVCHD or BD content by reading BDMV\index.bdmv. It checks
 * the file's header, follows the big-endian extension data offset to the entry table, and marks
 * AVCHD when an entry of type EXTDATATYPE points at an IDEX block. Without such a block, the
 * absence of all BD-specific folders also counts as AVCHD. The whole parse uses one buffer that
 * each read overwrites from its start or a given index.
 */
using System.IO;

using Ellemex.Recode.CommonContracts;
using System.Diagnostics;

namespace Ellemex.Recode.Helper.MediaSource
{
    public class MediaSourceTypeHelper
    {
        /// <summary>
        /// BUFFERSIZE covers the largest entry table the one-byte count allows: 255 entries of 12
        /// bytes need 3060 of its 3072 bytes.
        /// </summary>
        public const int INDEXREADLEN       = 78;
        public const int EXTHEADERLEN       = 8;
        public const int DATAENTRYLEN       = 12;
        public const int EXTDATATYPE        = 0x1000;
        public const int BUFFERSIZE         = 12 * 256;
        public const int APPINFOBDMVSTART   = 40;
        public const int APPINFOAVCHDSTART  = 36;
        public const int APPINFOAVCHDSIZE   = 44;

        public static MediaSourceType CheckIsAVCHDOrBD(string path)
        {
            string   storagePathRoot = path;
            bool     bBDMV = false;
            bool     bAVCHD = false;
            string   sInfo = string.Empty;

            // File.OpenRead throws when index.bdmv is missing, so such a folder gets an exception
            // instead of a type.
            using (FileStream file = File.OpenRead(Path.Combine(storagePathRoot, "BDMV\\index.bdmv")))
            {
                byte[]  data = new byte[BUFFERSIZE];
                int     readLen, index;

                // A file shorter than the header leaves both flags false, so only the folder test
                // at the end decides.
                if ((readLen = file.Read(data, 0, INDEXREADLEN)) == INDEXREADLEN)
                {
                    // The second byte is compared with the value of INDEXREADLEN.
                    if (data[0] == 'I' && data[1] == INDEXREADLEN && data[2] == 'D' && data[3] == 'X')
                    {
                        // Any sixth byte other than '1' marks plain BDMV, which also rules out the
                        // folder fallback.
                        if (data[5] != '1')
                        {
                            bBDMV = true;
                        }
                        else
                        {
                            int ExtensionDataOffset;
                            int appInfoLen;
                            int nEntries;

                            // Bytes 12 to 15 form a big-endian offset; for example, 00 00 01 2C
                            // gives 300.
                            ExtensionDataOffset = (data[4 * 3] << 24 | data[4 * 3 + 1] << 16 | data[4 * 3 + 2] << 8 | data[4 * 3 + 3]);

                            long testOffset = 0;
                            testOffset = (ExtensionDataOffset - 5);
                            if (testOffset >= 0) testOffset = file.Seek(testOffset, SeekOrigin.Begin);

                            if (ExtensionDataOffset >= 0) file.Seek(ExtensionDataOffset, SeekOrigin.Begin);
                            appInfoLen = 0;
                            if (ExtensionDataOffset >= 0 && ExtensionDataOffset == file.Seek(ExtensionDataOffset, SeekOrigin.Begin) &&
                                (4) == file.Read(data, 0, 4))
                            {
                                // A zero length at the offset ends the parse. Otherwise the next 8
                                // bytes go into data[4..11], so data[7] below is the fourth header
                                // byte and holds the entry count.
                                if ((appInfoLen = (data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3])) != 0 &&
                                    EXTHEADERLEN == file.Read(data, 4, EXTHEADERLEN))
                                {
                                    int nExtensions;
                                    if ((nExtensions = (data[0 + 0] << 24 | data[0 + 1] << 16 | data[0 + 2] << 8 | data[0 + 3])) != 0)
                                    {
                                        nEntries = data[7];
                                        // The whole table must be read in full; for example, 3
                                        // entries need 36 bytes.
                                        if (nEntries != 0 && nEntries * DATAENTRYLEN == file.Read(data, 0, nEntries * DATAENTRYLEN))
                                        {
                                            // The first 100 buffer bytes are written to the trace
                                            // as characters.
                                            for (int count = 0; count < 100; count++)
                                            {
                                                sInfo += "index: " + count + "; " + "Char: " + ((char)data[count]) + "\r\n";
                                            }
                                            Trace.TraceInformation(sInfo);
                                            for (index = 0; index < nEntries; index++)
                                            {
                                                // Entry fields are bytes 0-1 for the type, 4-7 for
                                                // the offset relative to the extension data, and
                                                // 8-11 for the length, all big-endian; entry 1
                                                // starts at byte 12.
                                                int type = (data[index * DATAENTRYLEN + 0] << 8 |
                                                            data[index * DATAENTRYLEN + 1]);
                                                int ofs = (data[index * DATAENTRYLEN + 4 + 0] << 24 |
                                                           data[index * DATAENTRYLEN + 4 + 1] << 16 |
                                                           data[index * DATAENTRYLEN + 4 + 2] << 8 |
                                                           data[index * DATAENTRYLEN + 4 + 3]);
                                                int length = (data[index * DATAENTRYLEN + 8] << 24 |
                                                              data[index * DATAENTRYLEN + 9] << 16 |
                                                              data[index * DATAENTRYLEN + 10] << 8 |
                                                              data[index * DATAENTRYLEN + 11]);

                                                // For example, extension data at 300 and an entry
                                                // offset of 20 give an absolute position of 320.
                                                int nThisOffs = ExtensionDataOffset + ofs;

                                                // Entries of another type, shorter than 4 bytes, or
                                                // whose block does not start with IDEX are skipped;
                                                // any single match sets bAVCHD.
                                                if (type != EXTDATATYPE || length < 4 ||
                                                    nThisOffs != file.Seek(nThisOffs, SeekOrigin.Begin) ||
                                                    (4) != file.Read(data, 0, 4) ||
                                                    data[0] != 'I' || data[1] != 'D' || data[2] != 'E' || data[3] != 'X')
                                                {
                                                    continue;
                                                }
                                                bAVCHD = true;
                                                for (int count = 0; count < 100; count++)
                                                {
                                                    sInfo += "index: " + count + "; " + "Char: " + ((char)data[count]) + "\r\n";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            // AVCHD is also chosen when the header did not mark BDMV and none of the CERTIFICATE,
            // AUXDATA, BDJO, JAR or META folders exist; any one of them present yields
            // MediaStore_BD_AVCHD.
            if (bAVCHD || (!bBDMV && !Directory.Exists(Path.Combine(storagePathRoot, "CERTIFICATE")) &&
                !Directory.Exists(Path.Combine(storagePathRoot, "BDMV\\AUXDATA")) &&
                !Directory.Exists(Path.Combine(storagePathRoot, "BDMV\\BDJO")) &&
                !Directory.Exists(Path.Combine(storagePathRoot, "BDMV\\JAR")) &&
                !Directory.Exists(Path.Combine(storagePathRoot, "BDMV\\META"))))
            {
                // we have avchd
                return MediaSourceType.MediaStore_AVCHD_BD;
            }
            return MediaSourceType.MediaStore_BD_AVCHD;
        }
    }
}
