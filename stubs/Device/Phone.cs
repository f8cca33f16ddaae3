// Stand-in for an Android phone: installs the app (its assembly and resources), launches the activity
// marked MainLauncher, runs the main thread, prints the screen and takes typed input.
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Device;

public sealed class Phone
{
    private int _recordsShown;

    public Phone(string appDll, string dataDir)
    {
        var appDir = Path.GetDirectoryName(Path.GetFullPath(appDll))!;
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
        {
            var file = Directory.GetFiles(Path.Combine(appDir, "runtimes"), "*" + name + "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => f.Contains(RuntimeInformation.RuntimeIdentifier.Split('-')[0]) && f.Contains(RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant()));
            return file != null ? NativeLibrary.Load(file) : IntPtr.Zero;
        };
        Host.Install(Assembly.LoadFrom(Path.GetFullPath(appDll)), dataDir);
    }

    /// <summary>Launches the app's MainLauncher activity, as tapping its icon does; an app already running is closed first.</summary>
    public string Start()
    {
        Host.Invoke(() =>
        {
            foreach (var activity in Host.Activities.ToList()) Host.Remove(activity);
            lock (Host.Overlays) Host.Overlays.Clear();
        });
        var launcher = Host.MainLauncher() ?? throw new InvalidOperationException("The app has no MainLauncher activity");
        Host.Invoke(() => Host.StartActivity(new Intent(Host.Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher), Host.Application));
        return Settle();
    }

    private string Settle()
    {
        Host.Settle();
        return Screen();
    }

    /// <summary>Runs one typed command and returns the screen after it.</summary>
    public string Do(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Screen();
        string? error = null;
        try
        {
            error = Host.Invoke(() => Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray()));
        }
        catch (Exception e)
        {
            error = (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message;
        }
        var screen = Settle();
        return error == null ? screen : "! " + error + "\n" + screen;
    }

    private static string Rest(string[] args, int from) => string.Join(' ', args.Skip(from));

    private string? Run(string command, string[] args)
    {
        switch (command)
        {
            case "screen": return null;
            case "tap":
                var view = Find(args[0], args.Length > 1 ? int.Parse(args[1]) : 1);
                if (view == null) return "no view " + args[0];
                // A touch that the view does not take goes on to its parents, as on a phone.
                for (View? v = view; v is { Enabled: true } && !v.PerformClick(); v = v.Parent) { }
                return null;
            case "dialog":
                var button = args[0] switch { "positive" => "button1", "negative" => "button2", _ => "button3" };
                return Find(button, 1)?.PerformClick() == null ? "no dialog button " + args[0] : null;
            case "menu": return PickMenu(args[0]);
            case "type": return Type(args[0], Rest(args, 1), false);
            case "search": return Type(args[0], Rest(args, 1), true);
            case "scroll": return Find(args[0], 1) is IScrollable s ? (s.ScrollToEnd() ? null : "nothing more to scroll") : "no list " + args[0];
            case "pull": return Find(args[0], 1) is IRefreshable r ? (r.Pull() ? null : "no refresh") : "no list " + args[0];
            case "swipe": return Find(args[0], 1) is ISwipeable w ? (w.SwipeRow(int.Parse(args[1]) - 1, args.Length > 2 && args[2] == "start") ? null : "row not swiped") : "no list " + args[0];
            case "seek": return Find(args[0], 1) is SeekBar bar ? Do(() => bar.Drag(int.Parse(args[1]))) : "no seek bar " + args[0];
            case "pick": return Find(args[0], 1) is IPickable p ? (p.Pick(Rest(args, 1)) ? null : "nothing to pick " + Rest(args, 1)) : "no tabs " + args[0];
            case "back": Back(); return null;
            case "offline": Host.SetOffline(true); return null;
            case "online": Host.SetOffline(false); return null;
            case "work":
                // Pending WorkManager work runs here only when this command asks for it, on a pool
                // thread. On Android the system runs enqueued work by itself once the work's
                // constraints are met.
                Task.Run(() => AndroidX.Work.WorkManager.RunPending());
                return null;
            case "open":
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0])).AddCategory(Intent.CategoryBrowsable);
                Host.StartActivity(intent, Host.Application);
                return null;
            default: return "unknown command " + command;
        }
    }

    private static string? Do(Action action) { action(); return null; }

    private static void Back()
    {
        object? top;
        lock (Host.Overlays) top = Host.Overlays.LastOrDefault(o => o is IOverlay { Transient: false });
        if (top is IOverlay overlay) overlay.Back();
        else Host.Current?.OnBackPressed();
    }

    private static string? Type(string id, string text, bool submit)
    {
        var target = (object?)Find(id, 1) ?? (AllMenuItems().FirstOrDefault(m => Res.Name(m.item.ItemId) == id).item?.ActionView);
        switch (target)
        {
            case ITypeable t: t.Type(text, submit); return null;
            case TextView tv: tv.Text = text; tv.Error = null; return null; // typing clears a field's error, as on a phone
            default: return "no field " + id;
        }
    }

    /// <summary>The screen's roots, top first: overlays with views, then the activity's window.</summary>
    private static IEnumerable<View> Roots()
    {
        List<object> overlays;
        lock (Host.Overlays) overlays = Host.Overlays.ToList();
        foreach (var o in Enumerable.Reverse(overlays))
            if (o is IOverlay { Content: { } content }) yield return content;
        if (Host.Current is { } activity) yield return activity.Window.DecorView;
    }

    private static IEnumerable<View> Visible(View view)
    {
        if (view.Visibility != ViewStates.Visible) yield break;
        yield return view;
        if (view is ViewGroup g)
            foreach (var c in g.Children.ToList())
            foreach (var v in Visible(c)) yield return v;
    }

    private static View? Find(string idName, int nth) =>
        Roots().SelectMany(Visible).Where(v => v.Id != -1 && Res.Name(v.Id) == idName).Skip(nth - 1).FirstOrDefault();

    private static IEnumerable<(IMenuItem item, Func<bool> select)> AllMenuItems()
    {
        List<object> overlays;
        lock (Host.Overlays) overlays = Host.Overlays.ToList();
        var menus = Enumerable.Reverse(overlays).OfType<IMenuView>().Concat(Roots().SelectMany(Visible).OfType<IMenuView>());
        foreach (var m in menus)
            foreach (var item in Items(m.Menu))
                yield return (item, () => m.Select(item));
        if (Host.Current is { OptionsMenu: { } options } activity)
            foreach (var item in Items(options))
                yield return (item, () => activity.OnMenuItemSelected(0, item));
    }

    private static IEnumerable<IMenuItem> Items(IMenu menu)
    {
        for (var i = 0; i < menu.Size(); i++)
        {
            var item = menu.GetItem(i)!;
            if (!item.IsVisible) continue;
            yield return item;
            if (item.SubMenu != null)
                foreach (var sub in Items(item.SubMenu)) yield return sub;
        }
    }

    private static string? PickMenu(string idName)
    {
        var found = AllMenuItems().FirstOrDefault(m => Res.Name(m.item.ItemId) == idName);
        if (found.item == null) return "no menu item " + idName;
        found.select();
        return null;
    }

    /// <summary>The screen as text: the activity, what is over it, and what left the app since the last look.</summary>
    public string Screen() => Host.Invoke(() =>
    {
        var sb = new StringBuilder();
        var activity = Host.Current;
        if (activity == null)
        {
            sb.AppendLine("(home screen: the app is closed)");
        }
        else
        {
            var rtl = activity.Window.DecorView.LayoutDirection == LayoutDirection.Rtl ? " rtl" : "";
            sb.AppendLine($"== {activity.GetType().Name} \"{activity.Title}\"{rtl} ==");
            Print(sb, activity.Window.DecorView, 0);
            if (activity.OptionsMenu is { } menu && Items(menu).Any())
                sb.AppendLine("options menu: " + string.Join(" | ", Items(menu).Select(Describe)));
        }
        List<object> overlays;
        lock (Host.Overlays) overlays = Host.Overlays.ToList();
        foreach (var o in overlays.OfType<IOverlay>())
        {
            sb.AppendLine("-- " + o.Describe() + " --");
            if (o.Content != null) Print(sb, o.Content, 1);
            if (o is IMenuView m) sb.AppendLine("  menu: " + string.Join(" | ", Items(m.Menu).Select(Describe)));
        }
        // Toasts are dropped once printed, so each appears on one screen only. On a phone a toast
        // stays up for its set duration, however often the screen is looked at.
        lock (Host.Overlays) Host.Overlays.RemoveAll(o => o is Toast);
        lock (Host.Records)
        {
            foreach (var r in Host.Records.Skip(_recordsShown)) sb.AppendLine(">> " + r);
            _recordsShown = Host.Records.Count;
        }
        lock (Host.Notifications)
            foreach (var n in Host.Notifications) sb.AppendLine(n);
        return sb.ToString();
    });

    private static string Describe(IMenuItem item) =>
        $"{Res.Name(item.ItemId) ?? "item"} \"{item.Title}\"{(item.IsChecked ? " *" : "")}";

    private static void Print(StringBuilder sb, View view, int depth)
    {
        if (view.Visibility != ViewStates.Visible) return;
        var name = view.Id != -1 ? Res.Name(view.Id) : null;
        var text = view.Describe();
        var shown = name != null || text != null;
        if (shown)
        {
            sb.Append(' ', depth * 2).Append(name ?? "-").Append(' ').Append(view.GetType().Name);
            if (text != null) sb.Append(' ').Append(text);
            sb.AppendLine();
        }
        if (view is IMenuView menuView)
            sb.Append(' ', depth * 2 + 2).AppendLine("menu: " + string.Join(" | ", Items(menuView.Menu).Select(Describe)));
        if (view is not ViewGroup group) return;
        var rows = view is IScrollable or ISwipeable;
        var i = 0;
        foreach (var child in group.Children.ToList())
        {
            if (rows && child.Visibility == ViewStates.Visible) sb.Append(' ', depth * 2 + 2).AppendLine($"[{++i}]");
            Print(sb, child, shown ? depth + 1 : depth);
        }
    }
}
