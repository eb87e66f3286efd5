// Stand-in for the host program notepad.exe (View log): opens the text file given as its argument, read-only,
// in a window titled with the file's name.
using System;
using System.IO;
using System.Windows.Forms;

namespace Notepad
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string path = string.Join(" ", args);
            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = File.ReadAllText(path) };
            var form = new Form { Text = Path.GetFileName(path.Replace('\\', '/')) + " - Notepad", Width = 800, Height = 600 };
            form.Controls.Add(text);
            form.Shown += (s, e) => text.Select(0, 0);
            Application.Run(form);
        }
    }
}
