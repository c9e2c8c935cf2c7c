// Runs one public call of CoolTVData against a back end and prints what it gives:
//   MONO_IOMAP=all mono CoolTVData.Example.exe <host> <call> [arguments]
// <call> is a service method (GetResourcesByDirId 1, SearchResources 1 key, GetEpisodeUrl 1 1, ...),
// GetUserAgent, GetOsName or GetUId of EnvironmentHelper, or md5 <text>.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CoolTVData;
using CoolTVData.Model;
using CoolTVData.Services;

static class Program
{
    /// <summary>
    /// The call name goes to the first type in this list that has a public method of that name, so
    /// a name shared by two services runs on the earlier one.
    /// </summary>
    static readonly Type[] services = { typeof(TypeService), typeof(ResourceService), typeof(MessageService), typeof(ThumbnailsService), typeof(AppInfoService) };
    /// <summary>
    /// done and completedArgs are shared between Run and OnCompleted, so only one call can be
    /// waited on at a time.
    /// </summary>
    static readonly ManualResetEvent done = new ManualResetEvent(false);
    static object completedArgs;

    static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        // The exit code is 2 for usage errors and unknown calls, 1 for failed calls and 0 on
        // success.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: CoolTVData.Example.exe <host> <call> [arguments]");
            return 2;
        }
        HostHelper.HOST = args[0];
        string call = args[1];
        if (call == "md5")
        {
            // With no text argument the empty string is hashed; each byte prints as two lowercase
            // hex digits, so byte 10 becomes "0a".
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(args.Length > 2 ? args[2] : ""));
            Console.WriteLine(string.Concat(hash.Select(b => b.ToString("x2"))));
            return 0;
        }
        // A name that matches a public EnvironmentHelper method is invoked as a static method with
        // no arguments.
        MethodInfo helper = typeof(EnvironmentHelper).GetMethod(call);
        if (helper != null)
        {
            // The browser and OS ids are looked up in the lists that TypeService loads.
            if (call != "GetUId" && (Run(new TypeService(), "GetBrowserTypes") == null || Run(new TypeService(), "GetOSTypes") == null))
                return Failed();
            Console.WriteLine(helper.Invoke(null, null));
            return 0;
        }
        Type service = services.FirstOrDefault(s => s.GetMethod(call) != null);
        if (service == null)
        {
            Console.WriteLine("unknown call: " + call);
            return 2;
        }
        // Arguments after the call name are passed on, and parameters without one take their
        // default, so a bare GetThumbnails asks for 20.
        object result = Run(Activator.CreateInstance(service), call, args.Skip(2).ToArray());
        // Status, PageInfo and Result are read by reflection because the event args type differs
        // from service to service.
        if (result == null || (int)result.GetType().GetProperty("Status").GetValue(result) != RequestResultStatus.Succeed)
            return Failed();
        object page = result.GetType().GetProperty("PageInfo").GetValue(result);
        if (page != null)
            Console.WriteLine("page: " + Format(page));
        foreach (object item in (IEnumerable)result.GetType().GetProperty("Result").GetValue(result))
            Console.WriteLine(Format(item));
        // GetAppInfo also replaces CBoxInfo.Currunt, so its entries are printed as key and value.
        if (call == "GetAppInfo")
            foreach (var pair in CBoxInfo.Currunt)
                Console.WriteLine("CBoxInfo.Currunt[" + pair.Key + "]: " + Format(pair.Value));
        return 0;
    }

    /// <summary>
    /// Calls the method with the arguments converted to its parameter types and waits for its
    /// Completed event; gives the event's args, null when the call failed.
    /// </summary>
    static object Run(object service, string call, params string[] values)
    {
        MethodInfo method = service.GetType().GetMethod(call);
        EventInfo completed = service.GetType().GetEvent(call + "Completed");
        // OnCompleted is closed over the event's generic argument so that its signature matches
        // the event's handler type.
        MethodInfo onCompleted = typeof(Program).GetMethod("OnCompleted", BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(completed.EventHandlerType.GetGenericArguments());
        completed.AddEventHandler(service, Delegate.CreateDelegate(completed.EventHandlerType, onCompleted));
        object[] arguments = method.GetParameters()
            .Select((p, i) => i < values.Length ? Convert.ChangeType(values[i], p.ParameterType) : p.DefaultValue).ToArray();
        // The signal and the stored args are cleared first so that nothing from an earlier Run is
        // returned.
        done.Reset();
        completedArgs = null;
        method.Invoke(service, arguments);
        // The wait lasts at most 30 seconds; if it times out, completedArgs is still null and the
        // caller reports failure.
        done.WaitOne(TimeSpan.FromSeconds(30));
        return completedArgs;
    }

    static void OnCompleted<T>(object sender, T args)
    {
        completedArgs = args;
        done.Set();
    }

    static int Failed()
    {
        Console.WriteLine("failed");
        return 1;
    }

    static string Format(object value)
    {
        // Values are printed directly, collections are joined with spaces, and other objects print
        // as Name=value pairs formatted recursively.
        if (value == null || value is string || value is Uri || value.GetType().IsPrimitive || value is DateTime)
            return Convert.ToString(value);
        if (value is IEnumerable)
            return string.Join(" ", ((IEnumerable)value).Cast<object>());
        return string.Join(", ", value.GetType().GetProperties().Select(p => p.Name + "=" + Format(p.GetValue(value))));
    }
}
