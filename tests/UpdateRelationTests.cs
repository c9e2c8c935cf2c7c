/*
 * Tests the update library by writing update info as XML and binary, reading it back, and running
 * CheckUpdate.BeginCheckUpdate on files placed beside the test assembly. Each test gets its own
 * temp folder, made in the constructor. Dispose deletes that folder and the Version, Temp and
 * Update.exe files that the update tests leave in the base directory, so no test sees another's
 * leftovers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Update.Relation;
using Xunit;

public class UpdateRelationTests : IDisposable
{
    /// <summary>
    /// Joined to names as CheckUpdate joins them.
    /// </summary>
    private static readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a new GUID folder.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public UpdateRelationTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
        // Directory.Delete throws on a missing folder, hence the Exists checks. File.Delete below
        // needs none because it ignores missing files.
        foreach (string directory in new[] { "Version", "Temp" })
            if (Directory.Exists(baseDirectory + directory))
                Directory.Delete(baseDirectory + directory, true);
        foreach (string file in new[] { "Update.exe", "Update.exe.args" })
            File.Delete(baseDirectory + file);
    }

    [Theory]
    [InlineData("info.xml")]
    [InlineData("info.bin")]
    public void UpdateInfoWrittenIsReadBack(string name)
    {
        string file = Path.Combine(folder, "sub", name);
        // The extension picks the format, but SerializerRead is expected to read either one back.
        FileType type = name.EndsWith(".xml") ? FileType.Document : FileType.Binary;
        UpdateInfoGenerator.Create(new UpdateInfo { LastedAvailableVerssion = "2.1", DownloadAdress = "http://127.0.0.1/Temp.zip", ForceUpgrade = true }, file, type);
        UpdateInfo info = UpdateInfoReader.SerializerRead(file);
        Assert.Equal("2.1", info.LastedAvailableVerssion);
        Assert.Equal("http://127.0.0.1/Temp.zip", info.DownloadAdress);
        Assert.True(info.ForceUpgrade);
    }

    [Fact]
    public void XmlReadTakesOnlyXmlAndAnUnparsableForceUpgradeAsFalse()
    {
        string file = Path.Combine(folder, "info.txt");
        // "yes" is not a valid boolean, so the test expects ForceUpgrade to fall back to false
        // while the version is still read.
        File.WriteAllText(file, "<UpdateInfo><ForceUpgrade>yes</ForceUpgrade><LastedAvailableVerssion>3.0</LastedAvailableVerssion></UpdateInfo>");
        UpdateInfo info = UpdateInfoReader.XmlRead(file);
        Assert.False(info.ForceUpgrade);
        Assert.Equal("3.0", info.LastedAvailableVerssion);
        // No such file is ever written, so the exception is expected from the .bin name alone.
        Assert.Throws<NotSupportedException>(() => UpdateInfoReader.XmlRead(Path.Combine(folder, "info.bin")));
    }

    [Fact]
    public void SerializerReadOfBrokenXmlOrAnotherBinaryTypeGivesNull()
    {
        string xml = Path.Combine(folder, "broken.xml"), binary = Path.Combine(folder, "other.bin");
        // The XML is cut off mid-element, so it cannot be parsed.
        File.WriteAllText(xml, "<UpdateInfo><ForceUpgrade>tr");
        using (Stream stream = File.Create(binary))
            new BinaryFormatter().Serialize(stream, new List<string> { "2.0" });
        Assert.Null(UpdateInfoReader.SerializerRead(xml));
        Assert.Null(UpdateInfoReader.SerializerRead(binary));
    }

    /// <summary>
    /// Version/UpdateInfo.xml names versionOnFile and Temp holds Temp.zip, beside this assembly.
    /// </summary>
    private static void PrepareUpdate(string versionOnFile)
    {
        UpdateInfoGenerator.Create(new UpdateInfo { LastedAvailableVerssion = versionOnFile }, baseDirectory + "Version/UpdateInfo.xml", FileType.Document);
        Directory.CreateDirectory(baseDirectory + "Temp");
        File.WriteAllText(baseDirectory + "Temp/Temp.zip", "zip");
    }

    [Fact]
    public void BeginCheckUpdateStartsTheUpdaterWithItsFiveArguments()
    {
        PrepareUpdate("2.0");
        // A shell script stands in for the updater and writes its arguments to Update.exe.args ($0
        // is the script's own path).
        File.WriteAllText(baseDirectory + "Update.exe", "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
        // The chmod call makes this test depend on a Unix-like system.
        System.Diagnostics.Process.Start("chmod", "+x \"" + baseDirectory + "Update.exe\"").WaitForExit();
        Assert.True(new CheckUpdate("1.0", "http://127.0.0.1:9/UpdateInfo.xml").BeginCheckUpdate(UpdatePattern.Automatic));
        string written = "";
        // The updater runs on its own, so the loop polls up to 100 times, 100 ms apart (about 10
        // s), until the newline that echo writes last shows the line is complete.
        for (int i = 0; i < 100 && !written.EndsWith("\n"); i++)
        {
            Thread.Sleep(100);
            if (File.Exists(baseDirectory + "Update.exe.args"))
                written = File.ReadAllText(baseDirectory + "Update.exe.args");
        }
        string[] arguments = written.Trim().Split(' ');
        // Splitting on spaces assumes no argument contains one. Index 1 is not compared.
        Assert.Equal(new[] { "1.0", "http://127.0.0.1:9/UpdateInfo.xml", "Automatic", "UpdateInfo.xml" }, new[] { arguments[0], arguments[2], arguments[3], arguments[4] });
    }

    [Fact]
    public void BeginCheckUpdateDeletesATempFolderOfTheCurrentVersion()
    {
        PrepareUpdate("1.0");
        // The file already names the current version 1.0, so no update starts.
        Assert.False(new CheckUpdate("1.0", "http://127.0.0.1:9/UpdateInfo.xml").BeginCheckUpdate(UpdatePattern.Automatic));
        Assert.False(Directory.Exists(baseDirectory + "Temp"));
    }

    [Fact]
    public void BeginCheckUpdateWithNoUpdaterAnswersFalse()
    {
        PrepareUpdate("2.0");
        Assert.False(new CheckUpdate("1.0", "http://127.0.0.1:9/UpdateInfo.xml").BeginCheckUpdate(UpdatePattern.Automatic));
        // With no Update.exe present, the downloaded Temp.zip must still be there.
        Assert.True(File.Exists(baseDirectory + "Temp/Temp.zip"));
    }
}
