using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CoolTVData;
using CoolTVData.Model;
using CoolTVData.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// CoolTVData against the back-end stand-in, started in this process with TestData.json.
/// </summary>
public class CoolTVDataTests : IClassFixture<CoolTVDataTests.BackEnd>
{
    /// <summary>
    /// xUnit builds one BackEnd for the whole class and disposes it after the last test, so all
    /// tests share one server and its data.
    /// </summary>
    public class BackEnd : IDisposable
    {
        public readonly string Host = "http://127.0.0.1:" + FreePort();
        private readonly GaeaServer.Server server;

        public BackEnd()
        {
            server = new GaeaServer.Server(Host + "/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData.json"));
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    private readonly string host;

    public CoolTVDataTests(BackEnd backEnd)
    {
        // xUnit creates the class anew for each test, so HOST is set back to the fixture before
        // every test; the failure test points it elsewhere and does not restore it.
        host = HostHelper.HOST = backEnd.Host;
    }

    private static int FreePort()
    {
        // Port 0 asks the system for any free port; the listener stops again at once, so only the
        // number is kept for a later bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Subscribes, makes the call and gives the args of the first completion event.
    /// </summary>
    private static T Await<T>(Action<EventHandler<T>> subscribe, Action call) where T : class
    {
        T result = null;
        ManualResetEventSlim done = new ManualResetEventSlim();
        // The handler is added through the caller's subscribe lambda and never removed; it records
        // the args and releases the wait.
        subscribe((sender, e) => { result = e; done.Set(); });
        call();
        // A false Wait fails the test; the args returned may be null, which the failure test
        // relies on.
        Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no completion event");
        return result;
    }

    private static DateTime Day(int year, int month, int day)
    {
        return new DateTime(year, month, day);
    }

    [Fact]
    public void TypeListsGiveEachItemWithItsFields()
    {
        TypeService service = new TypeService();
        var actions = Await<GetListEventArgs<ActionType>>(h => service.GetActionTypesCompleted += h, () => service.GetActionTypes());
        // Type lists come back in the data file's order, since no sort is asked for.
        Assert.Equal(new[] { "喜剧", "战争" }, actions.Result.Select(t => t.Name));
        Assert.False(actions.Result[1].IsActive);
        // TotalCount counts the whole list on the server, not just the items of this page.
        Assert.Equal(2, actions.PageInfo.TotalCount);
        Assert.Equal("cn", Await<GetListEventArgs<AreaType>>(h => service.GetAreaTypesCompleted += h, () => service.GetAreaTypes()).Result.Single().Alias);
        Assert.Equal("电视剧", Await<GetListEventArgs<ContentType>>(h => service.GetContentTypesCompleted += h, () => service.GetContentTypes()).Result.Single().Name);
        Assert.Equal(2, Await<GetListEventArgs<QualityType>>(h => service.GetQualityTypesCompleted += h, () => service.GetQualityTypes()).Result.Single().Id);
    }

    [Fact]
    public void GetResourcesByDirIdPagesNewestReleaseFirst()
    {
        ResourceService service = new ResourceService();
        // Page 1 of size 2 over the three programmes of directory 1: totalPages is (3 + 2 - 1) / 2
        // = 2, so HasNext is true, and page 2 then holds only the third.
        var first = Await<GetListEventArgs<Resource>>(h => service.GetResourcesByDirIdCompleted += h, () => service.GetResourcesByDirId(1, 1, 2));
        Assert.Equal(new[] { 1, 2 }, first.Result.Select(r => r.Id));
        Assert.Equal("武林外传", first.Result[0].Title);
        // The release date arrives as a millisecond count since 1970 and must come back as
        // midnight of that day.
        Assert.Equal(Day(2006, 1, 1), first.Result[0].ReleasedOn);
        Assert.Equal(3, first.PageInfo.TotalCount);
        Assert.True(first.PageInfo.HasNext);
        service = new ResourceService();
        var second = Await<GetListEventArgs<Resource>>(h => service.GetResourcesByDirIdCompleted += h, () => service.GetResourcesByDirId(1, 2, 2));
        Assert.Equal(3, second.Result.Single().Id);
    }

    /// <summary>
    /// Each of the three address shapes reaches the server with the parameters it names.
    /// </summary>
    [Theory]
    [InlineData(-1, "1970", "-1", new[] { 2, 1 })]
    [InlineData(-1, "2000", "2010", new[] { 1 })]
    [InlineData(2, "2000", "2010", new[] { 2 })]
    public void SearchResourcesKeepsTheMatchingProgrammes(int areaTypeId, string yearFrom, string yearTo, int[] ids)
    {
        ResourceService service = new ResourceService();
        var found = Await<GetListEventArgs<Resource>>(h => service.SearchResourcesCompleted += h,
            () => service.SearchResources(1, "WU", areaTypeId, 1, 30, yearFrom, yearTo));
        // Ids are compared in reply order, so each row checks both which programmes match the key
        // and their order.
        Assert.Equal(ids, found.Result.Select(r => r.Id));
    }

    [Fact]
    public void GetResourcesByIdGivesTheProgramme()
    {
        ResourceService service = new ResourceService();
        var resource = Await<GetListEventArgs<Resource>>(h => service.GetResourcesByIdCompleted += h, () => service.GetResourcesById(1)).Result.Single();
        Assert.Equal("同福客栈", resource.Description);
        Assert.Equal(45, resource.Duration);
        Assert.Equal(Day(2011, 1, 1), resource.UpdatedOn);
    }

    [Fact]
    public void GetResourcesByIdOnAReplyLackingAFieldGivesAnEmptyListAndAnError()
    {
        ResourceService service = new ResourceService();
        // Programme 9 lacks a field the service reads; the event still comes, with an empty list
        // rather than null args.
        var args = Await<GetListEventArgs<Resource>>(h => service.GetResourcesByIdCompleted += h, () => service.GetResourcesById(9));
        Assert.Empty(args.Result);
        Assert.NotEqual(RequestResultStatus.Succeed, args.Status);
        Assert.NotNull(args.Error);
    }

    [Fact]
    public void GetEpisodeByResourceIdPagesTheEpisodes()
    {
        ResourceService service = new ResourceService();
        // Page 2 of size 1 over programme 1's two episodes: HasPre holds because pageNo 2 is above
        // 1, and the single item is part 2.
        var args = Await<GetListEventArgs<Episode>>(h => service.GetEpisodeByResourceIdCompleted += h, () => service.GetEpisodeByResourceId(1, 2, 1));
        Assert.Equal(2, args.Result.Single().PartNo);
        Assert.Equal(2, args.PageInfo.TotalCount);
        Assert.True(args.PageInfo.HasPre);
    }

    [Fact]
    public void GetEpisodeByIdGivesThatEpisodeOfThatProgramme()
    {
        ResourceService service = new ResourceService();
        // Programme id first, then episode id; the server looks for the episode only among that
        // programme's episodes.
        var episode = Await<GetListEventArgs<Episode>>(h => service.GetEpisodeByIdCompleted += h, () => service.GetEpisodeById(1, 2)).Result.Single();
        Assert.Equal("第二回", episode.Title);
        Assert.Equal("http://m.test/2.flv", episode.PlayUrl);
    }

    [Fact]
    public void GetEpisodeUrlSplitsTheJoinedLinks()
    {
        ResourceService service = new ResourceService();
        // One url record whose links arrive joined in one string; PlayUrl holds them split, in
        // order.
        var url = Await<GetListEventArgs<EpisodeUrl>>(h => service.GetEpisodeUrlCompleted += h, () => service.GetEpisodeUrl(1, 1)).Result.Single();
        Assert.Equal(new[] { "http://m.test/1-a.flv", "http://m.test/1-b.flv" }, url.PlayUrl);
        Assert.Equal(2, url.QualityTypeId);
    }

    [Fact]
    public void GetMessagesGivesEachMessageWithItsProgramme()
    {
        MessageService service = new MessageService();
        // The server copies the programme's title and thumbnail into each message, so these values
        // belong to programme 1.
        var message = Await<GetListEventArgs<Message>>(h => service.GetMessagesCompleted += h, () => service.GetMessages()).Result.Single();
        Assert.Equal("武林外传", message.ResTitle);
        Assert.Equal("http://img.test/1.jpg", message.ResThumbnail);
        Assert.Equal(Day(2011, 2, 1), message.EndOn);
    }

    [Fact]
    public void GetNotificationGivesEachNotification()
    {
        MessageService service = new MessageService();
        var notify = Await<GetListEventArgs<Notify>>(h => service.GetNotificationCompleted += h, () => service.GetNotification()).Result.Single();
        Assert.Equal("维护", notify.Title);
        Assert.Equal(Day(2011, 1, 2), notify.EndOn);
    }

    [Fact]
    public void GetThumbnailsGivesTheNewestAbsoluteLinksAndDropsARelativeOne()
    {
        ThumbnailsService service = new ThumbnailsService();
        // Asks for the three most recently updated thumbnails; one of them is relative and is
        // dropped, which leaves two absolute links.
        var args = Await<GetListEventArgs<Uri>>(h => service.GetThumbnailsCompleted += h, () => service.GetThumbnails(3));
        Assert.Equal(new[] { "http://img.test/1.jpg", "http://img.test/3.jpg" }, args.Result.Select(u => u.ToString()));
    }

    private static void LoadBrowserAndOSTypes()
    {
        TypeService service = new TypeService();
        // These asserts only check that each call completed with args; the ids the calling tests
        // expect come from what these calls load.
        Assert.NotNull(Await<GetListEventArgs<BrowserType>>(h => service.GetBrowserTypesCompleted += h, () => service.GetBrowserTypes()));
        Assert.NotNull(Await<GetListEventArgs<OSType>>(h => service.GetOSTypesCompleted += h, () => service.GetOSTypes()));
    }

    private static void SetBrowser(string name, string version, string outOfBrowser)
    {
        Environment.SetEnvironmentVariable("SILVERLIGHT_BROWSER_NAME", name);
        Environment.SetEnvironmentVariable("SILVERLIGHT_BROWSER_VERSION", version);
        Environment.SetEnvironmentVariable("SILVERLIGHT_OUT_OF_BROWSER", outOfBrowser);
    }

    [Fact]
    public void BrowserAndOSIdsComeFromTheLoadedLists()
    {
        try
        {
            SetBrowser("Microsoft Internet Explorer", "8.0", null);
            LoadBrowserAndOSTypes();
            Assert.Equal("3", EnvironmentHelper.GetUserAgent());
            Assert.Equal("4", EnvironmentHelper.GetOsName());
        }
        finally
        {
            // Cleared in finally, so a failed assert leaves no browser settings behind for later
            // tests.
            SetBrowser(null, null, null);
        }
    }

    [Fact]
    public void BrowserAndOSIdsBeforeTheListsLoadOutOfBrowserAndForAnUnlistedBrowser()
    {
        try
        {
            // Reflection sets both static lists back to null to recreate the state before any
            // load; null is the target because the properties are static.
            typeof(EnvironmentHelper).GetProperty("BrowserTypes").SetValue(null, null);
            typeof(EnvironmentHelper).GetProperty("OSTypes").SetValue(null, null);
            Assert.Equal("unkown", EnvironmentHelper.GetUserAgent());
            Assert.Equal("2", EnvironmentHelper.GetOsName());
            LoadBrowserAndOSTypes();
            // Out of browser the id is "0" even for a listed browser, and so is a version the list
            // lacks, as IE 6.0 shows below.
            SetBrowser("Microsoft Internet Explorer", "8.0", "true");
            Assert.Equal("0", EnvironmentHelper.GetUserAgent());
            SetBrowser("Microsoft Internet Explorer", "6.0", null);
            Assert.Equal("0", EnvironmentHelper.GetUserAgent());
        }
        finally
        {
            SetBrowser(null, null, null);
        }
    }

    /// <summary>
    /// Two runs of the example program give the same id.
    /// </summary>
    [Fact]
    public void GetUIdIsKeptAcrossRuns()
    {
        // Each run is a fresh mono process, so nothing held in memory carries over from the first
        // run to the second.
        string[] ids = Enumerable.Range(0, 2).Select(run =>
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoolTVData.Example.exe") + "\" " + host + " GetUId");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }).ToArray();
        Guid id;
        Assert.True(Guid.TryParse(ids[0], out id), ids[0]);
        Assert.Equal(ids[0], ids[1]);
    }

    [Fact]
    public void MD5CryptoServiceProviderGivesTheKnownDigests()
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        // These are the well-known digests of "abc" and of empty input, compared as lowercase hex
        // with BitConverter's dashes removed.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes("abc"))).Replace("-", "").ToLowerInvariant());
        Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", BitConverter.ToString(md5.ComputeHash(new byte[0])).Replace("-", "").ToLowerInvariant());
    }

    [Fact]
    public void GetAppInfoFillsCBoxInfoCurrunt()
    {
        AppInfoService service = new AppInfoService();
        Assert.Equal(2, Await<GetListEventArgs<AppInfoItem>>(h => service.GetAppInfoCompleted += h, () => service.GetAppInfo()).Result.Count);
        // Keys keep the order of the reply's items, Version first.
        Assert.Equal(new[] { "Version", "BufferSeconds" }, CBoxInfo.Currunt.Keys);
        Assert.Equal("1.2.0", CBoxInfo.Currunt["Version"].InfoValue);
        Assert.Equal(2, CBoxInfo.Currunt["BufferSeconds"].InfoGroupNo);
    }

    /// <summary>
    /// No server, status 0 from the server, and a body that is not JSON each give null args, once.
    /// </summary>
    [Theory]
    [InlineData("no server")]
    [InlineData("status 0")]
    [InlineData("not JSON")]
    public void AFailedRequestGivesNullArgsOnce(string failure)
    {
        HttpListener notJson = null;
        // Nothing listens on a freshly probed port, so the connection itself fails.
        if (failure == "no server")
            HostHelper.HOST = "http://127.0.0.1:" + FreePort();
        if (failure == "not JSON")
        {
            // A bare listener on a fresh port answers with HTML, so the body cannot be parsed as
            // the envelope.
            HostHelper.HOST = "http://127.0.0.1:" + FreePort();
            notJson = new HttpListener();
            notJson.Prefixes.Add(HostHelper.HOST + "/");
            notJson.Start();
            // Armed for one request only, which is all this test makes.
            notJson.BeginGetContext(result =>
            {
                HttpListenerResponse response = notJson.EndGetContext(result).Response;
                byte[] body = Encoding.UTF8.GetBytes("<html>not found</html>");
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }, null);
        }
        try
        {
            int raised = 0;
            ResourceService service = new ResourceService();
            // A second handler counts events apart from the one Await adds; the pause below gives
            // any second event time to arrive before the count is checked.
            service.GetResourcesByIdCompleted += (s, e) => Interlocked.Increment(ref raised);
            Assert.Null(Await<GetListEventArgs<Resource>>(h => service.GetResourcesByIdCompleted += h, () => service.GetResourcesById(99)));
            Thread.Sleep(300);
            Assert.Equal(1, raised);
        }
        finally
        {
            if (notJson != null)
                notJson.Close();
        }
    }
}
