/*
 * Starts a WPF application that shows MainWindow and runs until shutdown.
 */
using System;
using System.Windows;

namespace HostExample
{
    static class Program
    {
        /// <summary>
        /// WPF requires a single-threaded apartment UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
