using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObleZo.Tests
{
    /// <summary>
    /// Test helper: while it lives, every message box the code shows on this thread is answered at once (Mono's
    /// MessageBoxForm is closed, giving Cancel) and its text is kept in Texts, so a test can tell which branch ran.
    /// </summary>
    public sealed class MessageBoxes : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Timer objTimer = new Timer { Interval = 20 };

        public MessageBoxes()
        {
            objTimer.Tick += (s, e) =>
            {
                foreach (Form objForm in Application.OpenForms)
                {
                    if (!objForm.GetType().Name.Contains("MessageBox"))
                        continue;
                    FieldInfo objField = objForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(Convert.ToString(objField?.GetValue(objForm)));
                    objForm.Close();
                    return;
                }
            };
            objTimer.Start();
        }

        public string All => string.Join("\n", Texts);

        public void Dispose() => objTimer.Dispose();
    }
}
