using System;

namespace ixdeVex.CL.Application
{
    /// <summary>
    /// The program's start, named by AssemblyInfo.cs.
    /// </summary>
    public static class Application
    {
        public static void Start()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }

        public static void Stop()
        {
            Properties.Settings.Default.Save();
        }

        [STAThread]
        public static void Main()
        {
            Start();
            System.Windows.Forms.Application.Run(new ixdeVex());
            Stop();
        }
    }
}
