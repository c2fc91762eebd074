namespace Level;

/// 인자 없이는 앱 목록을, <id> <out.png>로는 그 아이콘을 저장한다.
static class Program
{
  static void Main(string[] args)
  {
    if (args.Length == 2)
      Apps.SaveIcon(args[0], args[1]);
    else if (args.Length == 0)
      foreach (var a in Apps.List())
        Console.WriteLine($"{a.Id}\t{a.Name}\t{a.Path}");
  }
}
