/*
 * Starts a helper service executable and stops it again, handing it settings through named Windows
 * shared-memory sections. StartAsync sets the state to STARTED and raises Stopping. It then calls
 * ChangeProfileAsync, which builds a ServiceConfig from the game profile and the active server's
 * proxy entry and passes it to StartProxy. StartProxy serializes and encrypts the config into a
 * 128 KB mapping before it launches the process. WriteProxySettings separately publishes SOCKS
 * settings as plain JSON in a 1 KB mapping that replaces the previous one. The handles, the child
 * process and the exit signal are static, so there is one service per application, and Stop
 * releases both handles before it ends the process.
 */
using Veltetec;
using Veltetec.Model;
using Newtonsoft.Json;
using SharpRaven.Data;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

public class ServiceHost
{
    /// <summary>
    /// Resolved against the application's base directory by StartProxy.
    /// </summary>
    private const string SERVICE_EXE = "veltetec-svc.exe";

    private const string CONFIG_MMAP_NAME = "Global\\VeltetecSvcConfig";
    /// <summary>
    /// Size of the SOCKS settings mapping; the content must be at least one byte shorter to leave
    /// room for its terminating zero.
    /// </summary>
    private const uint CONFIG_MMAP_LEN = 1024;
    /// <summary>
    /// The service config is encrypted and Base64 encoded before it is written, which makes it
    /// about a third larger than its JSON, so the JSON must stay well under this size.
    /// </summary>
    private const uint CONFIG_MMAP_LEN_LLD = 131072; // 128KB
    private const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
    private const string ENCRYPTION_IV = "IV_PLACEHOLDER__";
    private static readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// These handles are kept open so that the mappings stay alive while the service reads them,
    /// because a named mapping goes away when its last handle closes.
    /// </summary>
    private static IntPtr cfgHandle = IntPtr.Zero, cfgHandleLLD = IntPtr.Zero;
    /// <summary>
    /// The running service process; it is null before any start and after StopProxy.
    /// </summary>
    private static Process svc = null;

    public enum ServiceResult
    {
        PENDING,
        SUCCESS,
        APP_NEEDS_RESTART,
        SYSTEM_NEEDS_RESTART,
        FAIL
    }

    public enum ServiceState
    {
        STARTED, STOPPED
    };

    public static event Action Stopping;

    private class SocksSettings
    {
        public string socks_address;
        public int socks_port;
        public string[] proxy_processes;
        public string[] proxy_addresses;
        public string[] bypass_domains;
    }

    private class ServiceConfig
    {
        public string game_id, mode, console_ip, console_gw,
                      console_mask, console_dns, server;

        public int local_port, stats_port;

        [JsonProperty("sn")]
        public string SerialNumber;

        public string token, routes, domains, acle;

        public string[] game_exes, platform_exes;


        public string hosts, hostsproxy;


        // profile
        public int fake_ping;

        [JsonProperty("lld")]
        public int Lld;

        public string server_adapter;
        public string[] candidate_servers;
    }

    public static ServiceState CurrentState = ServiceState.STOPPED;

    public static Exception LastException;

    /// <summary>
    /// Created anew by each StartProxy and completed by the Exited handler, so StartProxy can
    /// notice an early exit.
    /// </summary>
    private static TaskCompletionSource<bool> exited;

    /// <summary>
    /// Runs a hidden process on a task and yields its exit code; output is not captured, and the
    /// task faults if the process cannot start.
    /// </summary>
    private static Task<int> ExecCmd(string exe, string arguments)
    {
        return Task.Factory.StartNew(() =>
        {
            var start = new ProcessStartInfo(exe)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                Arguments = arguments
            };
            var process = Process.Start(start);
            process.WaitForExit();
            return process.ExitCode;
        });
    }

    private static async Task StartProxy(ServiceConfig config)
    {
        var json = JsonConvert.SerializeObject(config);
        // Must exist before the process starts, because Exited can fire as soon as the process is
        // running.
        exited = new TaskCompletionSource<bool>();
        // The mapping is written before the launch so the service finds its config at startup, and
        // the handle is stored so the mapping outlives this method.
        cfgHandleLLD = ConfigMmapCreate(Module.fj<string>(2359842102u), CONFIG_MMAP_LEN_LLD, json, true);

        var filename = Path.Combine(baseDirectory, SERVICE_EXE);
        // Standard input is redirected so that StopProxy can close it as the signal to exit.
        var startInfo = new ProcessStartInfo(filename)
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            RedirectStandardInput = true,
            RedirectStandardOutput = false,
            RedirectStandardError = false
        };
        svc = new Process();
        svc.StartInfo = startInfo;
        svc.EnableRaisingEvents = true;
        svc.Exited += onProcExited;
        svc.Start();

        // Waits at most one second: an exit within that time is checked as a failed start, and a
        // process still running after it counts as started.
        await TaskEx.WhenAny(
            exited.Task,
            TaskEx.Delay(1000)
        );

        // An exit with code 0 within the second raises no error.
        if (svc.HasExited && svc.ExitCode != 0)
        {
            var version = Environment.OSVersion.Version;
            // On OS version 6.1 the error message is formatted with text chosen by whether the OS
            // is 64-bit.
            if (version.Major == 6 && version.Minor == 1)
            {
                var message = Module.fk<string>(660878747u);
                if (Environment.Is64BitOperatingSystem)
                {
                    throw new Exception(string.Format(message, Module.fm<string>(4001930605u)));
                }
                throw new Exception(string.Format(message, Module.fk<string>(2043552436u)));
            }
            throw new Exception(Module.fk<string>(2286339157u));
        }
    }

    private static void onProcExited(object sender, EventArgs e)
    {
        // TrySetResult does nothing if the source is already completed, so a repeated event cannot
        // throw here.
        exited.TrySetResult(true);
    }

    private static void StopProxy()
    {
        if (svc != null)
        {
            try
            {
                // Closing standard input asks the service to exit; it then gets two seconds before
                // it is killed.
                svc.StandardInput.Close();

                svc.WaitForExit(2000);
                if (!svc.HasExited)
                {
                    svc.Kill();
                    svc.WaitForExit();
                }
            }
            catch (Exception)
            {
                svc.Kill();
            }
            svc = null;
        }
    }


    /// <summary>
    /// Kills every process with this name; GetProcessesByName expects the name without the .exe
    /// extension.
    /// </summary>
    private static void CloseProxy(string name)
    {
        var procs = Process.GetProcessesByName(name);
        for (var i = 0; i < procs.Length; i++)
        {
            procs[i].Kill();
        }
    }

    /// <summary>
    /// 共享资源，请勿高并发
    /// </summary>
    public static void WriteProxySettings(
        string name, string server, int port,
        string[] processes, string[] addresses, string bypass)
    {
        // Null arrays become empty ones and bypass is split on commas, so "a.com,b.com" gives two
        // entries and the JSON never holds null for these lists.
        var config = new SocksSettings()
        {
            socks_address = server,
            socks_port = port,

            proxy_processes = processes ?? new string[0],
            proxy_addresses = addresses ?? new string[0],
            bypass_domains = bypass == null ? new string[0] : bypass.Split(','),
        };
        var str = JsonConvert.SerializeObject(config);

        // The new mapping is created before the old handle is released, so a reused name stays in
        // existence throughout; if creation throws, the old handle is still kept.
        var previous = cfgHandle;
        cfgHandle = ConfigMmapCreate(name, CONFIG_MMAP_LEN, str, false);
        ReleaseHandle(previous);
    }

    private static IntPtr ConfigMmapCreate(string name, uint size, string content, bool encrypt = false)
    {
        // uint.MaxValue as the file handle asks for a mapping backed by the page file rather than
        // a disk file.
        var handle = NativeMemoryApi.CreateFileMapping(uint.MaxValue, IntPtr.Zero,
            NativeMemoryApi.PageProtection.PageReadWrite, 0u, size, name);
        if (handle == IntPtr.Zero)
        {
            throw new Exception(Module.fj<string>(30187697u), new Win32Exception(Marshal.GetLastWin32Error()));
        }

        // The whole section is mapped for writing only long enough to copy the content in.
        var view = NativeMemoryApi.MapViewOfFile(handle, NativeMemoryApi.FileMapAccess.FileMapWrite, 0u, 0u, size);
        if (view == IntPtr.Zero)
        {
            NativeMemoryApi.CloseHandle(handle);
            throw new Exception(Module.fm<string>(2429801964u), new Win32Exception(Marshal.GetLastWin32Error()));
        }

        if (encrypt)
        {
            content = Encrypt(content);
        }

        // The view takes the ANSI bytes, which a multi-byte character makes more than its
        // chars, and the zero that ends them.
        var length = Encoding.Default.GetByteCount(content);
        // With size 1024, 1023 ANSI bytes plus the zero fill the view exactly, while 1024 bytes
        // are rejected.
        if (length >= size)
        {
            NativeMemoryApi.UnmapViewOfFile(view);
            NativeMemoryApi.CloseHandle(handle);
            throw new Exception("The settings do not fit in the shared memory");
        }
        var buffer = Marshal.StringToHGlobalAnsi(content);
        // Copies the counted bytes plus one to include the zero that ends the ANSI buffer.
        NativeMemoryApi.CopyMemory(view, buffer, (uint)length + 1);
        Marshal.FreeHGlobal(buffer);
        NativeMemoryApi.UnmapViewOfFile(view);

        return handle;
    }

    /// <summary>
    /// Uses AES-256 in CBC mode with PKCS7 padding: the key is the SHA-256 hash of the key
    /// constant's bytes, which gives the 32 bytes needed, and the IV constant's bytes are used
    /// directly and must number 16; the ciphertext is returned as Base64.
    /// </summary>
    private static string Encrypt(string plainText)
    {
        var aes = new AesCryptoServiceProvider();
        aes.BlockSize = 128;
        aes.KeySize = 256;
        aes.FeedbackSize = 128;
        aes.Padding = PaddingMode.PKCS7;
        aes.Mode = CipherMode.CBC;

        var key = new SHA256CryptoServiceProvider().ComputeHash(Encoding.Default.GetBytes(ENCRYPTION_KEY));
        var iv = Encoding.Default.GetBytes(ENCRYPTION_IV);
        var encryptor = aes.CreateEncryptor(key, iv);

        var memoryStream = new MemoryStream();
        string result;
        using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
        {
            using (var writer = new StreamWriter(cryptoStream))
            {
                writer.Write(plainText);
            }
            // Disposing the writer has already flushed the CryptoStream and its final padded
            // block, so the memory stream now holds the complete ciphertext.
            result = Convert.ToBase64String(memoryStream.ToArray(), Base64FormattingOptions.None);
        }
        return result;
    }

    /// <summary>
    /// Zero counts as nothing to release and returns true; otherwise the CloseHandle result is
    /// returned.
    /// </summary>
    public static bool ReleaseHandle(IntPtr handle)
    {
        if (handle != IntPtr.Zero)
        {
            return NativeMemoryApi.CloseHandle(handle);
        }
        return true;
    }

    /// <summary>
    /// The state is set before the config is built, and ChangeProfileAsync sets it back to STOPPED
    /// if anything fails.
    /// </summary>
    public static Task<ServiceResult> StartAsync(GameProfile profile)
    {
        CurrentState = ServiceState.STARTED;
        Stopping?.Invoke();

        return ChangeProfileAsync(profile);
    }

    private static async Task<ServiceResult> ChangeProfileAsync(GameProfile profile)
    {
        try
        {
            // Any exception from this lookup onward is caught below and turned into FAIL.
            var proxy = Server.cache[Server.activeArea].proxy;
            var config = new ServiceConfig
            {
                game_id = profile.Id,
                mode = Module.fk<string>(502462068u),
                server = proxy.server,
                SerialNumber = proxy.sn,
                token = proxy.token,
                domains = profile.Domains,
                acle = profile.AccessRules,
                stats_port = SettingsStore.GetInstance().ServicePort,
                platform_exes = profile.PlatformExes,
                hosts = profile.Hosts,
                hostsproxy = profile.HostsProxy,
                fake_ping = profile.FakePing ?? 0,
                Lld = profile.Lld ?? 0,
                server_adapter = profile.ServerAdapter,
                candidate_servers = profile.CandidateServers,
            };

            #region console
            if (profile.Console != GameConsole.None)
            {
                ConsoleConfig.GenConfig();
                // The mode gets a suffix followed by the lower-case console name.
                config.mode = config.mode + Module.fk<string>(3906064342u) + profile.Console.ToString().ToLower();
                config.console_ip      = ConsoleConfig.IP;
                config.console_gw      = ConsoleConfig.Gateway;
                config.console_mask    = ConsoleConfig.Mask;
                config.console_dns     = Module.fm<string>(1179934626u);
            }
            #endregion

            #region svc
            // ProxyFlags 1 sends only routes, 2 sends only game executables, and any other value
            // sends both.
            switch (profile.ProxyFlags)
            {
                case 1:
                    config.routes = profile.Routes;
                    break;
                case 2:
                    config.game_exes = profile.GameExes;
                    break;
                default:
                    config.routes = profile.Routes;
                    config.game_exes = profile.GameExes;
                    break;
            }

            await StartProxy(config);
            #endregion
        }
        catch (Exception ex)
        {
            // The failure is stored and reported, and the state is reverted, so callers get FAIL
            // instead of an exception.
            LastException = ex;
            CurrentState = ServiceState.STOPPED;
            ErrorReporter.Client.Capture(new SentryEvent(ex));
            return ServiceResult.FAIL;
        }

        return ServiceResult.SUCCESS;
    }

    public static void LaunchProcess(string path, GameProfile profile)
    {
        var start = new ProcessStartInfo();
        start.FileName = path;
        // Starts the executable with its own folder as the working directory.
        start.WorkingDirectory = Path.GetDirectoryName(path);
        Process.Start(start);
    }

    public static bool Stop()
    {
        try
        {
            // Handles are closed and zeroed before the process is stopped, and the finally block
            // sets STOPPED even when false is returned.
            ReleaseHandle(cfgHandle);
            ReleaseHandle(cfgHandleLLD);
            cfgHandle = IntPtr.Zero;
            cfgHandleLLD = IntPtr.Zero;
            StopProxy();
        }
        catch
        {
            return false;
        }
        finally
        {
            CurrentState = ServiceState.STOPPED;
        }
        return true;
    }

    /// <summary>
    /// Runs two commands one after the other, each awaited until it exits; their exit codes are
    /// ignored.
    /// </summary>
    public static async Task RunHelperProcessesAsync()
    {
        await ExecCmd(Module.fk<string>(3825135435u), Module.fl<string>(2166148878u));
        await ExecCmd(Module.fl<string>(3993983859u), Module.fj<string>(276739210u));
    }

    /// <summary>
    /// Runs the same executable twice in sequence with different arguments, ignoring the exit
    /// codes.
    /// </summary>
    public static async Task RunCleanupProcessesAsync()
    {
        await ExecCmd(Module.fm<string>(369880338u), Module.fm<string>(3879582677u));
        await ExecCmd(Module.fm<string>(369880338u), Module.fl<string>(2715389191u));
    }
}
