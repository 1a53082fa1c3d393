// Stand-in for the Windows Script Host object model (a COM library) on systems without COM: Save()
// writes a small text file at the shortcut's path that names its target, arguments and working folder.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string pathLink;

        public WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            System.IO.File.WriteAllText(pathLink,
                $"TargetPath={TargetPath}\r\nArguments={Arguments}\r\nWorkingDirectory={WorkingDirectory}\r\n");
        }
    }
}
