/*
 * Wraps the SevenZip library to pack files into archives and to unpack them. The static
 * constructor points the library at the 7z.dll beside this assembly before any method uses the
 * library. CompressFile writes name.7z next to its source and then deletes the source, while
 * CompressFiles leaves its inputs in place.
 */
using System.IO;
using System.Reflection;

namespace Data
{
  public static class sCompression
  {
    static sCompression()
    {
      string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      SevenZip.SevenZipBase.SetLibraryPath(Path.Combine(assemblyDirectory, "7z.dll"));
    }
    public static string CompressFiles(string[] fullNames, string archiveFile)
    {
      var compressor = new SevenZip.SevenZipCompressor
      {
        CompressionLevel = SevenZip.CompressionLevel.Ultra,
        CompressionMethod = SevenZip.CompressionMethod.Default,
        CompressionMode = SevenZip.CompressionMode.Create,
        ZipEncryptionMethod = SevenZip.ZipEncryptionMethod.Aes256
      };
      compressor.CompressFiles(archiveFile, fullNames);
      return archiveFile;
    }
    public static string CompressFile(string fullName)
    {
      var compressor = new SevenZip.SevenZipCompressor
      {
        CompressionLevel = SevenZip.CompressionLevel.Ultra,
        CompressionMethod = SevenZip.CompressionMethod.Default,
        CompressionMode = SevenZip.CompressionMode.Create,
        ZipEncryptionMethod = SevenZip.ZipEncryptionMethod.Aes256
      };

      string archiveFile = fullName + ".7z";
      compressor.CompressFiles(archiveFile, fullName);
      // The source is deleted only after compression returns, so if compression throws, the source
      // file is kept.
      sFS.FileDelete(fullName);
      return archiveFile;
    }
    public static string DecompressFile(string fullName, string targetFolder = null)
    {
      // The extractor is disposed after use, which closes the archive.
      using (var extractor = new SevenZip.SevenZipExtractor(fullName))
      {
        string outFolder = targetFolder ?? sFS.GetPath(fullName);
        // Index 0 extracts only the first entry of the archive; without a target folder, the entry
        // goes to the archive's own folder.
        extractor.ExtractFiles(outFolder, 0);
        return outFolder;
      }
    }
  }
}
