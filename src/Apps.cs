/*
 * Builds a list of launchable programs from Start Menu shortcuts and finds where a program's
 * executable lives, so its icon can be saved as a PNG. List resolves every .lnk through the
 * WScript.Shell COM object and caches the result for ten minutes. Find looks first in that list,
 * then in running processes, the App Paths registry keys and the Windows folders. SaveIcon relies
 * on Find for the path.
 */
using System.Text.RegularExpressions;

namespace Level;

/// 인스톨러/문서 등 흔한 보조 바로가기는 거른다. id가 같은 실행 파일은 하나만 둔다.
static class Apps
{
  /// <summary>
  /// Applied twice: once to the shortcut name and once to the target's file name.
  /// </summary>
  static readonly Regex Skip = new(
      @"uninstall|제거|setup|install|설치|readme|help|도움말|website|웹사이트|manual|license|release notes|documentation|debug",
      RegexOptions.IgnoreCase);

  /// <summary>
  /// Shared by List and Find, so repeated lookups within ten minutes reuse one scan.
  /// </summary>
  static List<App>? cache;
  static DateTime cachedAt;

  public static List<App> List()
  {
    if (cache is not null && DateTime.Now - cachedAt < TimeSpan.FromMinutes(10))
      return cache;

    var dirs = new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
                       Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) };
    var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    var list = new List<App>();

    var shellType = Type.GetTypeFromProgID("WScript.Shell");
    // If the ProgID is unavailable, shell stays null, every shortcut is skipped, and an empty list
    // is cached.
    dynamic? shell = shellType is null ? null : Activator.CreateInstance(shellType);

    foreach (var dir in dirs.Where(Directory.Exists))
    {
      IEnumerable<string> lnks;
      try { lnks = Directory.EnumerateFiles(dir, "*.lnk",
                       new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }); }
      catch { continue; }

      foreach (var lnk in lnks)
      {
        var name = Path.GetFileNameWithoutExtension(lnk);
        if (Skip.IsMatch(name) || shell is null) continue;

        string target;
        try { target = (string)shell.CreateShortcut(lnk).TargetPath; }
        catch { continue; }

        // Only targets that are existing .exe files are kept.
        if (string.IsNullOrEmpty(target) ||
            !target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
            !File.Exists(target))
          continue;

        var id = Path.GetFileName(target).ToLowerInvariant();
        // The first shortcut for an executable wins, and the common Start Menu is scanned before
        // the user's. For example, two shortcuts to Code.exe both give id "code.exe", and only the
        // first is listed.
        if (!Skip.IsMatch(id) && seen.Add(id))
          list.Add(new(id, name, target));
      }
    }

    cache = list.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    cachedAt = DateTime.Now;
    return cache;
  }

  /// 실행 파일 이름(id)으로 경로를 찾는다 — 시작 메뉴에 없어도 고정해 띄워 둘 수 있게 한다.
  static string? Find(string id)
  {
    // The first source that yields a path wins, in the order shown below.
    if (List().FirstOrDefault(a => a.Id == id) is { } known) return known.Path;

    // Process names carry no extension, so "notepad.exe" is searched as "notepad".
    foreach (var p in System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(id)))
    {
      try
      {
        var path = Native.ProcessPath((uint)p.Id);
        if (path.Length > 0) return path;
      }
      catch { }
      finally { p.Dispose(); }
    }

    // PATH에 올라간 실행 파일은 "App Paths"에 경로가 적혀 있다.
    foreach (var hive in new[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine })
    {
      try
      {
        using var key = hive.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\" + id);
        // The default value may be quoted, so the quotes are trimmed before the existence check.
        if (key?.GetValue("") is string v && File.Exists(v.Trim('"'))) return v.Trim('"');
      }
      catch { }
    }

    // Windows가 빌트인으로 들고 다니는 도구(tabtip, lockapp 등).
    var windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
    foreach (var dir in new[] { Path.Combine(windir, "System32"), windir })
    {
      try
      {
        var p = Path.Combine(dir, id);
        // An id containing characters invalid in a file name is never combined into a path here.
        if (id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(p)) return p;
      }
      catch { }
    }
    return null;
  }

  /// 실행 파일의 아이콘을 PNG로 저장한다. id가 그 실행 파일이다(고정 버튼과 같은 이름).
  public static void SaveIcon(string id, string outPath)
  {
    // The ids in List are lowercase and the comparison in Find is ordinal, so the id is lowered
    // first.
    var path = Find(id.ToLowerInvariant());
    if (path is null || outPath.Length == 0) return;

    using var icon = System.Drawing.Icon.ExtractIcon(path, 0, 64) ?? System.Drawing.Icon.ExtractAssociatedIcon(path);
    if (icon is null) return;
    // The icon is drawn into a 32-bit ARGB bitmap so that transparency survives into the PNG.
    using var bmp = new System.Drawing.Bitmap(64, 64, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
    using (var g = System.Drawing.Graphics.FromImage(bmp))
    {
      g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
      g.DrawIcon(icon, new System.Drawing.Rectangle(0, 0, 64, 64));
    }
    bmp.Save(outPath, System.Drawing.Imaging.ImageFormat.Png);
  }

  /// id는 실행 파일의 이름 — 같은 프로그램을 고정하려면 고정 버튼에도 이 이름을 쓴다.
  public record App(string Id, string Name, string Path);
}
