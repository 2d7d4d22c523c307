using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share one display and the tests share the account stand-in: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreTro.Tests
{
    /// <summary>Starts the account stand-in from the test output on its default address.</summary>
    public sealed class AccountServiceFixture : IDisposable
    {
        private readonly Process service = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AccountService.exe"))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });

        public AccountServiceFixture()
        {
            service.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            service.Kill();
            service.Dispose();
        }
    }

    [CollectionDefinition("account service")]
    public class AccountServiceCollection : ICollectionFixture<AccountServiceFixture>
    {
    }

    internal static class Ui
    {
        /// <summary>
        /// Runs action, closing every window that it opens beside Form1; returns the text of each
        /// (a message box's message, else the window's title).
        /// </summary>
        public static List<string> Windows(Action action)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form window in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                    {
                        FieldInfo message = window.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(message != null ? (string)message.GetValue(window) : window.Text);
                        window.Close();
                    }
                };
                timer.Start();
                action();
            }

            return texts;
        }

        public static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments);
            }
        }
    }
}
