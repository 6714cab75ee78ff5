/*
 * Shared package URL and main program path, set at startup or by the version check.
 */
namespace UpdateTool.Common
{
    public class Constant
    {
        public static string ZipUrl { get; set; }
        public static string MainAppName { get; set; }
    }
}
