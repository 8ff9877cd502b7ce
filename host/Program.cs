namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            PlaceholderContent.Generate(args.Length > 0 ? args[0] : System.IO.Path.Combine(System.AppContext.BaseDirectory, "catalog"));
        }
    }
}
