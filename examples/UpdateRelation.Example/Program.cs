// Writes, reads and checks update info with UpdateRelation:
//   MONO_IOMAP=all mono UpdateRelation.Example.exe write <file> <version> <downloadAddress> [force]
//   MONO_IOMAP=all mono UpdateRelation.Example.exe read <file>
//   MONO_IOMAP=all mono UpdateRelation.Example.exe check <currentVersion> <address> <pattern>
using System;
using System.IO;
using Update.Relation;

static class Program
{
    /// <summary>
    /// Returns 0 on success, 1 when read gets null from UpdateInfoReader, and 2 for an unknown
    /// command or too few arguments.
    /// </summary>
    static int Main(string[] args)
    {
        string command = args.Length > 0 ? args[0] : "";
        if (command == "write" && args.Length >= 4)
        {
            // ForceUpgrade is true only when a fifth argument is exactly "force"; any other extra
            // argument leaves it false.
            UpdateInfo info = new UpdateInfo { LastedAvailableVerssion = args[2], DownloadAdress = args[3], ForceUpgrade = args.Length > 4 && args[4] == "force" };
            string extension = Path.GetExtension(args[1]);
            // The extension check is case-sensitive: update.xml or notes.txt is written as
            // Document, while update.XML, update.bin or a name without an extension is written as
            // Binary.
            UpdateInfoGenerator.Create(info, args[1], extension == ".xml" || extension == ".txt" ? FileType.Document : FileType.Binary);
            Console.WriteLine("written: " + args[1]);
            return 0;
        }
        if (command == "read" && args.Length >= 2)
        {
            UpdateInfo info = UpdateInfoReader.SerializerRead(args[1]);
            Console.WriteLine(info == null ? "unreadable"
                : "LastedAvailableVerssion=" + info.LastedAvailableVerssion + ", DownloadAdress=" + info.DownloadAdress + ", ForceUpgrade=" + info.ForceUpgrade);
            return info == null ? 1 : 0;
        }
        if (command == "check" && args.Length >= 4)
        {
            CheckUpdate check = new CheckUpdate(args[1], args[2]);
            // The pattern must name an UpdatePattern member or its number, or Enum.Parse throws
            // and the program ends unhandled.
            Console.WriteLine(check.BeginCheckUpdate((UpdatePattern)Enum.Parse(typeof(UpdatePattern), args[3])));
            return 0;
        }
        Console.WriteLine("usage: write <file> <version> <downloadAddress> [force] | read <file> | check <currentVersion> <address> <pattern>");
        return 2;
    }
}
