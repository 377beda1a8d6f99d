// Stand-in for the news site www.prirenex.com and the Weibo API (api.t.sina.com.cn), for local runs and tests.
using System.Runtime.InteropServices;
using ElmeLin.Site;

using var site = SiteServer.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine($"Site stand-in listening on http://127.0.0.1:{site.Port}");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
string stdin = null;
try { stdin = new FileInfo("/proc/self/fd/0").LinkTarget; } catch { }
if (stdin != "/dev/null")
    new Thread(() => { try { while (Console.ReadLine() != null) { } } catch { } stop.Set(); }) { IsBackground = true }.Start();
stop.Wait();
