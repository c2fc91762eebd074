/*
 * Finds the full executable path of a running process: opens a limited-query handle, asks kernel32
 * for its image name, and closes the handle in finally; a failed open or query gives an empty
 * string.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Level;

/// kernel32 호출을 모아 둔다.
static class Native
{
  const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

  [DllImport("kernel32.dll")]
  static extern IntPtr OpenProcess(uint access, bool inherit, uint pid);

  [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
  static extern bool QueryFullProcessImageNameW(IntPtr process, uint flags, StringBuilder name, ref uint size);

  [DllImport("kernel32.dll")]
  static extern bool CloseHandle(IntPtr handle);

  /// 실행 중인 프로세스의 실행 파일 전체 경로 — 열 수 없거나 읽을 수 없으면 "".
  public static string ProcessPath(uint pid)
  {
    var h = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
    if (h == IntPtr.Zero) return "";
    try
    {
      // The size holds the buffer capacity of 32768 characters going in and the written length
      // coming out, so ToString(0, size) cuts off the unused buffer.
      var size = 32768u;
      var sb = new StringBuilder((int)size);
      return QueryFullProcessImageNameW(h, 0, sb, ref size) ? sb.ToString(0, (int)size) : "";
    }
    finally { CloseHandle(h); }
  }
}
